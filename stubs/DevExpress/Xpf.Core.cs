// Stand-in for DevExpress.Xpf.Core (message box, loading decorator, theme helper).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => MessageBox.Show(messageBoxText);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => MessageBox.Show(messageBoxText, caption, button, icon);

        // A control not yet in a window shows an unowned box.
        public static MessageBoxResult Show(FrameworkElement owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var window = Window.GetWindow(owner);
            return window == null ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult)
                : MessageBox.Show(window, messageBoxText, caption, button, icon, defaultResult);
        }
    }

    public class LoadingDecorator : ContentControl
    {
        public static readonly DependencyProperty IsSplashScreenShownProperty =
            DependencyProperty.Register(nameof(IsSplashScreenShown), typeof(bool?), typeof(LoadingDecorator));

        public bool? IsSplashScreenShown
        {
            get => (bool?)GetValue(IsSplashScreenShownProperty);
            set => SetValue(IsSplashScreenShownProperty, value);
        }
    }

    // There are no themes here; only the chosen name is kept.
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
    }
}
