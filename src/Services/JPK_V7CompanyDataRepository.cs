using Sage.PL.JPK_SF.Interfaces.Repositories;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    /// <summary>
    /// The viewer shows the file's own subject data, so no company data is needed.
    /// </summary>
    public class JPK_V7CompanyDataRepository : ICompanyDataRepository
    {
    }
}
