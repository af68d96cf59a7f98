using System;
using System.Collections.Generic;
using System.Windows;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Utils
{
    /// <summary>
    ///     Allows you to control visibility and focus of Windows
    /// </summary>
    public static class WindowController
    {
        /// <summary>
        /// Holds every window shown through this class. A window is removed when it raises Closed.
        /// </summary>
        private static readonly List<Window> Windows = new List<Window>();

        
        /// <summary>
        /// Restores, shows and focuses only the first registered window whose type is exactly T.
        /// Returns false when there is none.
        /// </summary>
        public static bool Focus<T>() where T : Window
        {
            var type = typeof(T);

            foreach (var window in Windows)
            {
                // Compares exact runtime types, so a window of a type derived from T is never
                // matched.
                if (window.GetType() != type) continue;

                // Restored before Focus so that focus does not land on a minimised window.
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;

                if (window.Visibility != Visibility.Visible)
                    window.Show();

                window.Focus();

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Shows the Window and implements it into the visibility and focus control system
        /// </summary>
        /// <param name="window">Instance of window</param>
        public static void Show(Window window)
        {
            // Registered before Show so that Focus, Hide and Close can find the window as soon as
            // it appears.
            RegisterWindow(window);
            window.Show();
        }

        /// <summary>
        ///     Shows the Window,connects windows to main Revit process and implements it into the visibility and focus control system
        /// </summary>
        /// <param name="window">Instance of window</param>
        /// <param name="handle">Controls visibility window across specific Revit process</param>
        public static void Show(Window window, IntPtr handle)
        {
            RegisterWindow(window);
            window.Show(handle);
        }

        /// <summary>
        ///     Displays all loaded windows with provided type
        /// </summary>
        public static void Show<T>() where T : Window
        {
            var type = typeof(T);

            foreach (var window in Windows)
            {
                if (window.GetType() != type) continue;

                window.Show();
            }
        }

        /// <summary>
        ///     Hide an already loaded Window
        /// </summary>
        /// <typeparam name="T">Type of window</typeparam>
        public static void Hide<T>() where T : Window
        {
            var type = typeof(T);

            foreach (var window in Windows)
            {
                if (window.GetType() != type) continue;

                window.Hide();
            }
        }

        /// <summary>
        ///     Closes all windows with provided type
        /// </summary>
        /// <typeparam name="T">Type of window</typeparam>
        public static void Close<T>() where T : Window
        {
            var type = typeof(T);

            // Walks backwards because Close raises Closed, which removes the window from the list
            // during the loop. Going forwards would skip the next entry.
            for (var i = Windows.Count - 1; i >= 0; i--)
            {
                var window = Windows[i];

                if (window.GetType() != type) continue;

                window.Close();
            }
        }

        private static void RegisterWindow(Window window)
        {
            Windows.Add(window);
            // Registering the same window twice adds it twice and attaches two handlers. Each
            // handler removes one entry.
            window.Closed += (sender, _) =>
            {
                var closedWindow = (Window)sender;
                Windows.Remove(closedWindow);
            };
        }
    }
}
