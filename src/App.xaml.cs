/*
 * Starts the viewer by applying the theme and showing a splash screen, then exits if the start
 * check fails, or else runs the bootstrapper and shows the main window on the dispatcher. The
 * splash screen is given a lambda over MainWindowVisible, which becomes true once the main window
 * has loaded.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using Sage.PL.Common.Styles.Generic.Behaviors;
using Sage.PL.JPK_V7.Viewer.Services;
using Sage.PL.JPK_V7.Viewer.Views;

namespace Sage.PL.JPK_V7.Viewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Properties

        private bool MainWindowVisible { get; set; }

        #endregion

        #region Overrides

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Styles.SetApplicationSageTheme();

            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            // The lambda reads the property's current value each time it is called, not its value
            // at startup.
            JPK_V7SplashControl.Run(() => MainWindowVisible);

            if (JPK_V7StartChecker.Check() == false)
            {
                MainWindowVisible = true;
                DXMessageBox.Show("Program można uruchomić jedynie z poziomu systemu Sage.", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(-1);
            }

            // The task only hands the work back to the UI thread through Dispatcher.Invoke,
            // because WPF windows must be created and shown on that thread.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    new Bootstrapper().Run();
                    Current.MainWindow.Loaded += MainWindow_Loaded;
                    Current.MainWindow.Show();
                });
            });
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowVisible = true;
            Current.MainWindow.Activate();
            // Unsubscribing makes the activation happen only on the first load.
            Current.MainWindow.Loaded -= MainWindow_Loaded;
        }

        #endregion

        #region Methods

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is left false, so WPF still treats the exception as unhandled after the
            // message is shown.
            DXMessageBox.Show(e.Exception.ToString());
        }

        #endregion
    }
}
