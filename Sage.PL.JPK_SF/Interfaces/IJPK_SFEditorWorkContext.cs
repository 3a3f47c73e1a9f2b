/*
 * An empty interface; the viewer's controls accept a work context of this type but read nothing
 * from it.
 */
namespace Sage.PL.JPK_SF.Interfaces
{
    public interface IJPK_SFEditorWorkContext
    {
    }
}
