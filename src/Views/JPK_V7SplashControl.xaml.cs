/*
 * Shows a splash window on its own STA thread and keeps it responsive by pumping Win32 messages
 * directly. Run polls the caller's close condition between pumps, keeps pumping for about one more
 * second and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Drawing;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Sage.PL.JPK_V7.Viewer.Services;

namespace Sage.PL.JPK_V7.Viewer.Views
{
    /// <summary>
    /// Interaction logic for JPK_V7SplashControl.xaml
    /// </summary>
    public partial class JPK_V7SplashControl : Window
    {
        /// <summary>
        /// Laid out in sequence to match the Win32 MSG structure that PeekMessage fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Message
        {
            public IntPtr handle;
            public uint msg;
            public IntPtr wParam, lParam;
            public uint time;
            public System.Drawing.Point p;
        };
        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out Message lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax, uint wRemoveMsg);
        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(out Message lpMsg);
        [DllImport("user32.dll")]
        private static extern int DispatchMessage(out Message lpMsg);

        /// <summary>
        /// Tells PeekMessage to take each message it returns off the queue.
        /// </summary>
        static private uint PM_REMOVE = 0x0001;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public JPK_V7SplashControl()
        {
            InitializeComponent();

            this.Show();
            JPK_V7WindowPlacementService.CenterInRestoredWindowPlacement(this, Properties.Settings.Default.MainWindowSettings);
            // Invoking an empty delegate at Render priority lets pending work of higher priority
            // run first, so the window is drawn before the constructor returns.
            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate
            {
            }));
        }

        /// <summary>
        /// Run thread.
        /// </summary>
        /// <returns></returns>
        public static Thread Run(Func<bool> fCloseSplash)
        {
            // The window is created on the new thread, so that thread's message queue serves it.
            var t = new Thread(() =>
            {
                var splashScreenWindow = new JPK_V7SplashControl();

                // The callback is polled about every 10 ms, with messages pumped between checks.
                while (!fCloseSplash())
                {
                    ProcessMessage();
                }

                DateTime now = DateTime.Now;
                // The difference is negative and its Seconds part stays 0 until one full second
                // has passed, so this loop pumps for about one more second.
                while ((now - DateTime.Now).Seconds == 0)
                {
                    ProcessMessage();
                }

                splashScreenWindow.Close();
            });
            // WPF windows need an STA thread, and the state must be set before Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            return t;
        }

        /// <summary>
        /// Process message.
        /// </summary>
        /// <param name="sleep"></param>
        private static void ProcessMessage(int sleep = 10)
        {
            Message msg;
            // Drains every queued message before sleeping, so the window does not stop responding
            // while the loop waits.
            while (PeekMessage(out msg, 0, 0, 0, PM_REMOVE))
            {
                TranslateMessage(out msg);
                DispatchMessage(out msg);
            }
            if (sleep > 0)
                Thread.Sleep(sleep);
        }
    }
}
