/*
 * The panel mirrors App.Logic's state on screen. The constructor subscribes to its state, progress
 * and recoverable-error events, and each state switches between a progress view and an error view.
 * setupProgressView and setupErrorView choose which elements are visible and store optional
 * callbacks for the two buttons. When a callback is set, the click handlers run it. Otherwise
 * cancel calls App.finalize and the action button falls back to a default chosen by the current
 * state. Every setup call in mainLogicStateChanged passes no callbacks; only
 * showUnsupportedOsMessage supplies its own action.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace InstallerLogic
{
    /// <summary>
    /// Логика взаимодействия для MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl
    {
        /// <summary>
        /// Action-button callback stored by the last setupProgressView or setupErrorView call; null
        /// makes userActionBtnClick use userBtnDefaultAction.
        /// </summary>
        Action _userActionBtnAction;
        /// <summary>
        /// Cancel-button callback stored the same way; null makes cancelBtnClick call App.finalize.
        /// </summary>
        Action _cancelBtnAction;

        public MainPanel()
        {
            this.InitializeComponent();

            // Runs before the event subscriptions; a failure here is only logged, so construction
            // continues.
            initProductDependentProperties();

            App.Logic.StateChanged += mainLogicStateChanged;
            App.Logic.ActionProgress += mainLogicProgress;
            App.Logic.RecoverableErrorOccurred += mainLogicRecoverableErrorOccurred;

            // Initial title; the Downloading state replaces it with the expanded
            // ApplicationTitleFmt.
            _productTitle.Text = ProductResources.ApplicationName;
            _productDescription.Text = Strings.mainDescription;
        }

        /// <summary>
        /// Both download-related values only change the description line, leaving the current view
        /// and progress untouched; any other value is ignored.
        /// </summary>
        void mainLogicRecoverableErrorOccurred(MainLogic.RecoverableErrors error)
        {
            switch (error)
            {
                case MainLogic.RecoverableErrors.DownloadErrors:
                case MainLogic.RecoverableErrors.UnreliableConnection:
                {
                    setDescription(Strings.errorDownloadMessage);
                    break;
                }
            }
        }

        /// <summary>
        /// With delayMs above zero, beforeDelay is shown at once and text is passed with delayMs to
        /// Utils.execInDispatcher. For example, Installing passes 3000 and no beforeDelay, so the
        /// description is first set to null. With zero or a negative delay, text is set
        /// immediately.
        /// </summary>
        void setDescription(string text, int delayMs = 0, string beforeDelay = null)
        {
            if (delayMs > 0)
            {
                _actionDescription.Text = beforeDelay;
                Utils.execInDispatcher(delayMs, () => _actionDescription.Text = text);
            }
            else
            {
                _actionDescription.Text = text;
            }
        }

        void mainLogicProgress(int downloaded, int fullSize)
        {
            // Maximum is set before Value because WPF coerces Value into the Minimum–Maximum
            // range, so a Value set against the old maximum could be clamped. With downloaded 5
            // and fullSize 20, the bar stands at a quarter.
            _actionProgress.Maximum = fullSize;
            _actionProgress.Value = downloaded;

            // Only in Downloading does progress also rewrite the description; in other states just
            // the bar moves.
            switch (App.Logic.State)
            {
                case MainLogic.States.Downloading:
                {
                    setDescription(String.Format(Strings.downloadProgress,
                                                 Utils.getSizeString(downloaded),
                                                 Utils.getSizeString(fullSize)));
                    break;
                }
            }
        }

        void mainLogicStateChanged(MainLogic.States state)
        {
            switch (state)
            {
                // The size is not known yet, so setupProgressView leaves the bar indeterminate
                // under the downloading title.
                case MainLogic.States.WaitingForUrl:
                {
                    setupProgressView();
                    _actionTitle.Text = Strings.downloadingTitle;
                    break;
                }

                case MainLogic.States.Downloading:
                {
                    setupProgressView();
                    _actionTitle.Text = Strings.downloadingTitle;
                    // Switches to a determinate bar starting at zero, which mainLogicProgress then
                    // fills.
                    _actionProgress.IsIndeterminate = false;
                    _actionProgress.Value = 0.0;
                    _productTitle.Text = Utils.expandString(ProductResources.ApplicationTitleFmt);
                    break;
                }

                case MainLogic.States.Installing:
                {
                    setupProgressView();
                    _actionTitle.Text = Strings.installingTitle;
                    setDescription(Strings.installingDesc, 3000);
                    // Cancel is disabled while installing and re-enabled by InstallFinished or
                    // InstallError.
                    _cancelBtn.IsEnabled = false;
                    break;
                }

                // Does not switch views. It restores the window, hides the error panel and
                // re-enables cancel.
                case MainLogic.States.InstallFinished:
                {
                    App.MainWnd.WindowState = WindowState.Normal;
                    _errorPanel.Visibility = Visibility.Hidden;
                    _cancelBtn.IsEnabled = true;
                    break;
                }

                case MainLogic.States.DownloadError:
                {
                    setupErrorView();
                    _errorTitle.Text = Strings.errorDownloadTitle;
                    _errorDescription.Text = Strings.errorDownloadDesc;
                    _userActionBtn.Content = Strings.downloadManually;
                    _cancelBtn.IsEnabled = true;
                    break;
                }

                case MainLogic.States.InstallError:
                {
                    setupErrorView();
                    _errorTitle.Text = Strings.errorInstallTitle;
                    _errorDescription.Text = Strings.errorInstallDesc;
                    _userActionBtn.Content = Strings.showInExplorer;
                    _cancelBtn.IsEnabled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the progress elements, hides the error ones and makes the bar indeterminate. The
        /// arguments replace both stored callbacks, so a call without arguments clears earlier
        /// ones.
        /// </summary>
        void setupProgressView(Action actionBtnCB = null, Action cancelBtnCB = null)
        {
            _userActionBtnAction = actionBtnCB;
            _cancelBtnAction = cancelBtnCB;

            _errorPanel.Visibility = _userActionBtn.Visibility = _errorButtonsIndent.Visibility = Visibility.Hidden;
            _actionProgress.Visibility = _productPanel.Visibility = _progressPanel.Visibility = Visibility.Visible;
            _actionProgress.IsIndeterminate = true;

            _userActionBtn.Visibility = Visibility.Hidden;
            _errorSign.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The reverse of setupProgressView. It also resets the cancel caption, which
        /// showUnsupportedOsMessage changes to the exit text. Callers set the titles and button
        /// content afterwards.
        /// </summary>
        void setupErrorView(Action actionBtnCB = null, Action cancelBtnCB = null)
        {
            _userActionBtnAction = actionBtnCB;
            _cancelBtnAction = cancelBtnCB;

            _actionProgress.Visibility = _productPanel.Visibility = _progressPanel.Visibility = Visibility.Hidden;
            _errorSign.Visibility = _errorPanel.Visibility = _errorButtonsIndent.Visibility = Visibility.Visible;

            _userActionBtn.Visibility = Visibility.Visible;
            _cancelBtn.Content = Strings.cancel;
        }

        /// <summary>
        /// Any exception while loading MainImage is logged and swallowed, so the panel still builds
        /// without the image.
        /// </summary>
        void initProductDependentProperties()
        {
            try
            {
                _image.Source = ProductResources.MainImage;
            }
            catch (Exception ex)
            {
                Logging.Log(String.Format("Filed to itinialize product dependent properties: {0}", ex));
            }
        }

        void cancelBtnClick(object sender, RoutedEventArgs e)
        {
            if (_cancelBtnAction != null)
            {
                _cancelBtnAction();
            }
            else
            {
                App.finalize();
            }
        }

        void userActionBtnClick(object sender, RoutedEventArgs e)
        {
            if (_userActionBtnAction != null)
            {
                _userActionBtnAction();
            }
            else
            {
                userBtnDefaultAction();
            }
        }

        /// <summary>
        /// Acts only in DownloadError and InstallError, logging an ErrorButtonUsed event before
        /// acting. In other states a click does nothing. An empty ManualDownloadUrl means the click
        /// is only logged.
        /// </summary>
        void userBtnDefaultAction()
        {
            switch (App.Logic.State)
            {
                case MainLogic.States.DownloadError:
                {
                    Statistics.logEvent(Statistics.Events.ErrorButtonUsed, "action = openLink");
                   
                    if (!String.IsNullOrEmpty(ProductResources.ManualDownloadUrl))
                    {
                        Utils.openLink(ProductResources.ManualDownloadUrl);
                    }
                    break;
                }

                case MainLogic.States.InstallError:
                {
                    Statistics.logEvent(Statistics.Events.ErrorButtonUsed, "action = locateFile");
                    Utils.showFileInExplorer(App.Logic.ProductInstallerFile);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds an error view whose action callback opens rejectDetailsUrl. The button is shown
        /// only for a non-empty URL. No cancel callback is given, so the exit button calls
        /// App.finalize.
        /// </summary>
        internal void showUnsupportedOsMessage(string rejectDetailsUrl)
        {
            setupErrorView(() =>
            {
                if (!String.IsNullOrEmpty(rejectDetailsUrl))
                {
                    Utils.openLink(rejectDetailsUrl);
                }
            });

            _errorTitle.Text = Utils.expandString(Strings.errorUnsupportedOsTitle);
            _errorDescription.Text = Utils.expandString(Strings.errorUnsupportedOsDesc);

            if (!String.IsNullOrEmpty(rejectDetailsUrl))
            {
                _userActionBtn.Content = Strings.learnMore;
                _userActionBtn.Visibility = Visibility.Visible;
            }
            else
            {
                _userActionBtn.Visibility = Visibility.Hidden;
            }

            _cancelBtn.Content = Strings.exitButton;
            _cancelBtn.IsEnabled = true;
        }
    }
}
