/*
 * Hosts the installer's main window and guards closing it. While MainLogic is downloading the user
 * must confirm quitting, and while installing the user cannot quit. A forced close from
 * App.finalize skips both checks.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace InstallerLogic
{
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        /// Set only by forceClose; once it is true, OnClosing lets every close through.
        /// </summary>
        private bool _forceClosing;
        private ViewPanel _currentPanel;

        #endregion Fields

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods - Protected

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!_forceClosing)
            {
                var state = App.Logic.State;
                switch (state)
                {
                    // In these three states the close is cancelled first and then allowed only if
                    // showModal returns true.
                    case MainLogic.States.WaitingForUrl:
                    case MainLogic.States.Downloading:
                    case MainLogic.States.Checking:
                        e.Cancel = true;
                        if (MsgBox.showModal(Strings.quitDownloadDesc, Strings.quitDownloadTitle,
                            Strings.quitDownloadBtnQuit, Strings.quitDownloadBtnStay))
                        {
                            e.Cancel = false;
                        }
                        break;
                    // Installing always cancels the close; the message offers a single button.
                    case MainLogic.States.Installing:
                        e.Cancel = true;
                        MsgBox.showModal(Strings.quitInstallDesc, Strings.quitInstallTitle,
                            Strings.quitInstallBtnOk);
                        break;
                }

                // QuitManually is logged only when the close goes ahead; states not listed above
                // close without a prompt.
                if (!e.Cancel)
                {
                    Statistics.logEvent(Statistics.Events.QuitManually, $"State = {state}");
                }
            }
        }

        #endregion Methods - Protected

        #region Methods - Multi-purpose

        /// <summary>
        /// Only one overlay panel exists at a time: the previous one is removed before the new one
        /// is placed in grid row 1.
        /// </summary>
        private void showViewPanel(ViewPanel panel, bool hideMainPanel = true)
        {
            if (_currentPanel != null)
            {
                _contentGrid.Children.Remove(_currentPanel);
            }

            Grid.SetRow(panel, 1);
            _contentGrid.Children.Add(panel);

            _currentPanel = panel;
            _mainPanel.Visibility = hideMainPanel ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion Methods - Multi-purpose
    }
}
