/*
 * Handles the window's chrome buttons and dragging, and provides the forced close that
 * App.finalize uses to get past the quit confirmation.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace InstallerLogic
{
    public partial class MainWindow
    {
        #region Methods - Event handlers

        /// <summary>
        /// An ordinary close, so OnClosing may still cancel it or ask the user first.
        /// </summary>
        private void onCloseButton(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        internal void forceClose()
        {
            // Set before Close so that OnClosing skips its state checks and prompts.
            _forceClosing = true;
            MsgBox.forceClose();

            try
            {
                Close();
            }
            catch (Exception ex)
            {
                // Ignore exception if window is already destroyed
                Logging.Log($"Unexpected behavior on main window close: {ex}");
            }
        }

        private void onMaximize(Object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void onMinimize(Object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Lets the user move the window by dragging it while the left button is held.
        /// </summary>
        private void onLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion Methods - Event handlers
    }
}
