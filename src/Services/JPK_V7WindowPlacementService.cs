using System;
using System.Globalization;
using System.Windows;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    public static class JPK_V7WindowPlacementService
    {
        // "left,top,width,height;maximised" in the invariant culture, so a change of regional
        // settings between runs still reads back.
        public static string StoreWindowPlacement(Window window)
        {
            return window.RestoreBounds.ToString(CultureInfo.InvariantCulture) + ";" + (window.WindowState == WindowState.Maximized);
        }

        public static void RestoreWindowPlacement(Window window, string placement)
        {
            bool maximized;
            Rect? bounds = Read(placement, out maximized);
            if (bounds == null)
                return;
            window.Left = bounds.Value.Left;
            window.Top = bounds.Value.Top;
            window.Width = bounds.Value.Width;
            window.Height = bounds.Value.Height;
            window.WindowState = maximized ? WindowState.Maximized : WindowState.Normal;
        }

        // The splash is already shown, so its actual size is known.
        public static void CenterInRestoredWindowPlacement(Window window, string placement)
        {
            bool maximized;
            Rect? bounds = Read(placement, out maximized);
            if (bounds == null)
                return;
            window.Left = bounds.Value.Left + (bounds.Value.Width - window.ActualWidth) / 2;
            window.Top = bounds.Value.Top + (bounds.Value.Height - window.ActualHeight) / 2;
        }

        // Null for an empty or unreadable placement (the setting's default on a first run), which
        // leaves the window as it is.
        private static Rect? Read(string placement, out bool maximized)
        {
            maximized = false;
            try
            {
                string[] parts = placement.Split(';');
                maximized = bool.Parse(parts[1]);
                return Rect.Parse(parts[0]);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
