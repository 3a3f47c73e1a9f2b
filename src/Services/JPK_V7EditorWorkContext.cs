using Sage.PL.JPK_SF.Interfaces;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    /// <summary>
    /// The viewer edits nothing, so its work context holds nothing.
    /// </summary>
    public class JPK_V7EditorWorkContext : IJPK_SFEditorWorkContext
    {
    }
}
