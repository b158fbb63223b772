/*
 * Shows the EULA text with Accept and Decline buttons, reports the choice through the callback,
 * records a EulaShown statistics event that depends on whether text was found at the URL, and
 * opens clicked links.
 */
using System;
using System.Linq;

namespace InstallerLogic
{
    internal class EulaViewPanel : TextViewPanel
    {
        private MainLogic.AgreementShownCB _shownResultAction;
        
        internal EulaViewPanel(MainLogic.AgreementShownCB shownResultAction)
        {
            _shownResultAction = shownResultAction;

            AcceptButtonTitle = Strings.accept;
            DeclineButtonTitle = Strings.decline;

            performTextLoad(ProductResources.EulaUrl, ProductResources.EulaResource);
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

        protected override void onTextFromUrlFound(bool found)
        {
            // EulaShown event
            if(found)
            {
                // Splits on '-' and logs the last piece as the event value; a string with no '-'
                // is logged whole.
                var eulaLink = Strings.eulaUrl.Split('-'); // url/id format
                Statistics.logEvent(Statistics.Events.EulaShown, eulaLink.LastOrDefault());
            }
            else
            {
                // When the URL gave no text the event is still logged, with the value Error.
                Statistics.logEvent(Statistics.Events.EulaShown, "Error");
            }
        }

        protected override void onLinkClicked(string url)
        {
            Logging.Log("Open link from EULA: " + url);
            Utils.openLink(url);
        }
    }
}
