/*
 * Switches the window between its main panel and one overlay panel at a time: agreement pages,
 * modal messages and OS messages. An agreement already recorded in App.Context is reported to the
 * callback at once as shown and accepted, with no panel created.
 */
using System;
using System.Windows;

namespace InstallerLogic
{
    public partial class MainWindow
    {
        #region Methods

        /// <summary>
        /// The throbber is hidden on every path, including the early returns.
        /// </summary>
        internal void showEula(MainLogic.AgreementShownCB eulaShown)
        {
            _throbber.Visibility = Visibility.Hidden;

            if (true == App.Context.getBool("eula"))
            {
                eulaShown?.Invoke(true, true);
                return;
            }

            // If the EULA panel is already up, this returns without using eulaShown; the panel
            // created earlier keeps its own callback.
            if (_currentPanel is EulaViewPanel)
                return;

            var panel = new EulaViewPanel(eulaShown);
            showViewPanel(panel);
        }

        internal void showCepAgreement(MainLogic.AgreementShownCB caShown)
        {
            _throbber.Visibility = Visibility.Hidden;

            if (true == App.Context.getBool("cep"))
            {
                caShown?.Invoke(true, true);
                return;
            }

            if (_currentPanel is CepAgreementViewPanel)
                return;

            var panel = new CepAgreementViewPanel(caShown);
            showViewPanel(panel);
        }

        /// <summary>
        /// Returns the new panel so the caller can fill it in. Passing false keeps the main panel
        /// visible behind the overlay.
        /// </summary>
        internal ModalViewPanel showModalViewPanel(bool hideMainPanel = true)
        {
            var panel = new ModalViewPanel();
            showViewPanel(panel, hideMainPanel);
            return panel;
        }

        internal void showMainPanel()
        {
            if (_currentPanel != null)
            {
                _contentGrid.Children.Remove(_currentPanel);
                _currentPanel = null;
            }

            _throbber.Visibility = Visibility.Hidden;
            _mainPanel.Visibility = Visibility.Visible;
        }

        internal void eulaAccepted()
        {
            showMainPanel();
        }
        #endregion Methods

        /// <summary>
        /// The legacy message overlays a modal panel and leaves the main panel showing. The
        /// unsupported message below instead clears any overlay and writes into the main panel
        /// itself.
        /// </summary>
        internal void showLegacyOsMessage(string rejectDetailsUrl, Uri downloadUrl)
        {
            Utils.execInDispatcher(() =>
            {
                showModalViewPanel(false).showLegacyOsMessage(rejectDetailsUrl, downloadUrl);
            });
        }

        internal void showUnsupportedOsMessage(string rejectDetailsUrl)
        {
            Utils.execInDispatcher(()=>{
                showMainPanel();
                _mainPanel.showUnsupportedOsMessage(rejectDetailsUrl);
            });
        }
    }
}
