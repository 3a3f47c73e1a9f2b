using Sage.PL.JPK_SF.Interfaces.DTO;

namespace Sage.PL.JPK_SF.Interfaces.Services
{
    public interface IJPK_SF_ControlNavigator
    {
        T CreateControl<T>();

        /// <summary>
        /// Returns once the control's window has closed.
        /// </summary>
        void ShowControl<T>(T control, ShowWindowParams windowParams, bool showInTaskbar);
    }
}
