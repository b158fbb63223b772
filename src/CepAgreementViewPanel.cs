/*
 * Shows the CEP agreement text from a bundled resource with Enable and Disable buttons, reports
 * the user's choice through the callback given to the constructor, and logs and opens any link
 * clicked in the text.
 */
namespace InstallerLogic
{
    internal class CepAgreementViewPanel : TextViewPanel
    {
        private MainLogic.AgreementShownCB _shownResultAction;
        
        internal CepAgreementViewPanel(MainLogic.AgreementShownCB shownResultAction)
        {
            _shownResultAction = shownResultAction;

            AcceptButtonTitle = Strings.enable;
            DeclineButtonTitle = Strings.disable;

            performTextLoad(null, Strings.cepRes);
        }

        protected override void acceptButtonAction()
        {
            if(_shownResultAction != null)
                _shownResultAction(true, false);
        }

        protected override void declineButtonAction()
        {
            if (_shownResultAction != null)
                _shownResultAction(false, false);
        }

        protected override void onLinkClicked(string url)
        {
            Logging.Log("Open link from CEP: " + url);
            Utils.openLink(url);
        }
    }
}
