// Stand-in for the Awesome.Iiko.ViewSession package, which no package registry serves: shows a plugin's WPF window
// modally on a dispatcher thread of the session's own. WPF is loaded only when a view is shown (no WPF type in a
// signature, field or constructor), so that the plugin also starts where WPF is absent (Mono).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Awesome.Iiko.ViewSession.Enums;

namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
        void ShowView(Func<object> generator);
        void Close();
    }

    public sealed class ViewSession : IViewSession
    {
        private static readonly List<ViewSession> Sessions = new List<ViewSession>();
        private object _window;

        public ViewSession(ProcessAttachingType attachingType)
        {
            lock (Sessions)
            {
                Sessions.Add(this);
            }
        }

        public static void Initialize()
        {
            lock (Sessions)
            {
                Sessions.Clear();
            }
        }

        public static void Shutdown()
        {
            lock (Sessions)
            {
                Sessions.ForEach(session => session.Close());
                Sessions.Clear();
            }
        }

        public void ShowView(Func<object> generator)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    ShowDialog(generator);
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    _window = null;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
        }

        private void ShowDialog(Func<object> generator)
        {
            var window = (Window)generator();
            _window = window;
            window.ShowDialog();
        }

        public void Close()
        {
            if (_window != null)
            {
                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            var window = (Window)_window;
            window.Dispatcher.BeginInvoke(new Action(window.Close));
        }
    }
}

namespace Awesome.Iiko.ViewSession.Enums
{
    public enum ProcessAttachingType
    {
        None
    }
}

namespace Awesome.Iiko.ViewSession.Helpers
{
    using System.Windows.Forms;

    public static class ScreenHelper
    {
        public static Screen GetScreen(Func<Screen, bool> predicate) => Screen.AllScreens.FirstOrDefault(predicate);
    }
}
