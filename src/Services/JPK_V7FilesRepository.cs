/*
 * Gives the user's Documents folder as the default place to look for files.
 */
using System;
using Sage.PL.JPK_SF.Interfaces.Repositories;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    public class JPK_V7FilesRepository : IJPK_SFFilesRepository
    {
        public string DefaultPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }
}
