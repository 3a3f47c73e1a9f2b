/*
 * Creates controls through the Unity container and shows each one in its own window owned by the
 * main window. Whether modal or not, ShowControl returns only after the window has closed and then
 * disposes the control if it is disposable, so a control must not be reused after it has been
 * shown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Sage.PL.JPK_SF.Interfaces.DTO;
using Sage.PL.JPK_SF.Interfaces.Services;

namespace Sage.PL.JPK_SF.ViewLayer
{
    public class JPK_SF_ControlNavigator : IJPK_SF_ControlNavigator
    {
        private readonly IUnityContainer container;

        public JPK_SF_ControlNavigator(IUnityContainer container)
        {
            this.container = container;
        }

        public T CreateControl<T>()
        {
            // Unity can build concrete types that are not registered, through their constructors.
            return container.Resolve<T>();
        }

        public void ShowControl<T>(T control, ShowWindowParams windowParams, bool showInTaskbar)
        {
            var window = new Window
            {
                Title = windowParams.Title,
                Width = windowParams.Size.Width,
                Height = windowParams.Size.Height,
                Content = control,
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = showInTaskbar
            };
            if (windowParams.Modal)
            {
                window.ShowDialog();
            }
            else
            {
                // Callers rely on this returning only once the window has closed, so a nested
                // frame keeps the dispatcher running until then.
                var frame = new DispatcherFrame();
                // Ending the frame when the window closes is what lets PushFrame return.
                window.Closed += (sender, e) => frame.Continue = false;
                window.Show();
                Dispatcher.PushFrame(frame);
            }
            (control as IDisposable)?.Dispose();
        }
    }
}
