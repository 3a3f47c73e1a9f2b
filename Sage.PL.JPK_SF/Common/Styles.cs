/*
 * Switches the whole application to the DevExpress theme with the name given below.
 */
using DevExpress.Xpf.Core;

namespace Sage.PL.Common.Styles.Generic.Behaviors
{
    public static class Styles
    {
        public static void SetApplicationSageTheme()
        {
            ApplicationThemeHelper.ApplicationThemeName = "Sage";
        }
    }
}
