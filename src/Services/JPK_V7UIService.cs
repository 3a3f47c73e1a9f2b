/*
 * Shows the standard open-file dialog and returns the chosen path, or null when the user cancels.
 */
using Microsoft.Win32;
using Sage.PL.JPK_SF.Interfaces.Services;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    public class JPK_V7UIService : IJPK_SFUIService
    {
        public string OpenFile(string filter, string defaultExt, string fileName, string initialDirectory, string title)
        {
            var dialog = new OpenFileDialog { Filter = filter, DefaultExt = defaultExt, FileName = fileName, InitialDirectory = initialDirectory, Title = title };
            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
