/*
 * Keeps the main window's placement in application settings. The placement is restored on the
 * first activation, then stored and saved on every close.
 */
using Sage.PL.JPK_V7.Viewer.Properties;
using Sage.PL.JPK_V7.Viewer.Services;
using System.ComponentModel;
using System.Windows;

namespace Sage.PL.JPK_V7.Viewer
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            this.Activated += MainWindow_Activated;
            this.Closing += MainWindow_Closing;
        }

        private void MainWindow_Activated(object sender, System.EventArgs e)
        {
            JPK_V7WindowPlacementService.RestoreWindowPlacement(this, Settings.Default.MainWindowSettings);
            // Unsubscribing after the first run keeps later activations from moving the window
            // back to the stored placement.
            this.Activated -= MainWindow_Activated;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Settings.Default.MainWindowSettings = JPK_V7WindowPlacementService.StoreWindowPlacement(this);
            // Save writes the settings out, so the placement survives a restart.
            Settings.Default.Save();
        }
    }
}
