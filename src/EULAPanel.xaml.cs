/*
 * Shows the license agreement step of an installer. prepareEula starts a background task that
 * tries to download the agreement. If the download fails, the task uses an embedded resource
 * instead, then passes the stream to the UI thread to fill the rich text box. Both buttons log the
 * CEP checkbox state; accept also stores it in App.Context and hands control to the main window,
 * while decline finalizes the app. One cancellation source feeds both the task start and the
 * downloader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;


namespace InstallerLogic
{
    /// <summary>
    /// Interaction logic for EULAPanel.xaml
    /// </summary>
    public partial class EULAPanel : UserControl
    {
        internal bool IsEulaLoaded { get; private set; }
        private CancellationTokenSource _cancellator = new CancellationTokenSource();

        public EULAPanel()
        {
            InitializeComponent();
        }

        private void acceptBtnClick(object sender, RoutedEventArgs e)
        {
            bool sendCEP = _cepCheck.IsChecked.GetValueOrDefault();
            App.Context["SendCEP"] = sendCEP;
            Statistics.logEvent(Statistics.Events.EulaAccepted, sendCEP ? "cep_enabled" : "cep_disabled");
            App.MainWnd.eulaAccepted();
        }

        private void declineBtnClick(object sender, RoutedEventArgs e)
        {
            bool sendCEP = _cepCheck.IsChecked.GetValueOrDefault();
            Statistics.logEvent(Statistics.Events.EulaDeclined, sendCEP ? "cep_enabled" : "cep_disabled");
            App.finalize();
        }

        private void loadEula(Stream eulaStream)
        {
            // RichTextBox loading reads from the stream's current position, so it is rewound to
            // the start first.
            eulaStream.Position = 0;
            _throbber.Visibility = System.Windows.Visibility.Hidden;
            _eulaBox.Visibility = System.Windows.Visibility.Visible;
            // Loading into the selection of the still-empty box inserts the whole RTF document.
            _eulaBox.Selection.Load(eulaStream, DataFormats.Rtf);            
        }

        private void onCepLearnMoreClick(object sender, RoutedEventArgs e)
        {
            Utils.openLink(ProductResources.CepLearnMoreLink);
        }

        internal void cancel()
        {
            try
            {
                // With true, the first exception thrown by a registered callback escapes Cancel;
                // it is logged here, so cancel itself never throws.
                _cancellator.Cancel(true);
            }
            catch (Exception ex)
            {
                Logging.LogExt(string.Format("Unexpected error on cancel webRequest: {0}", ex));
            }
        }
        
        internal void prepareEula()
        {
            Statistics.logEvent(Statistics.Events.EulaWindowShown, null);
            // The token only stops the task if it is cancelled before the task starts; after that,
            // the downloader watches the same token.
            Task.Run(() =>processEulaLoading(), _cancellator.Token);
        }

        private void processEulaLoading()
        {        
            IsEulaLoaded = false;
            Stream eulaStream = getEULAFromUrl(Strings.eulaUrl);

            if( eulaStream != null)
            {
                // Statistics get the text after the last '-', e.g. "eula-en.rtf" gives "en.rtf".
                string[] splitedUrl = Strings.eulaUrl.Split('-');
                Statistics.logEvent(Statistics.Events.EulaShown, splitedUrl.LastOrDefault());
            }
            else
            {
                var resources = Application.GetResourceStream(new Uri(ProductResources.EulaResource));
                eulaStream = resources.Stream;
                Statistics.logEvent(Statistics.Events.EulaShown, "Error");
            }

            // Controls may only be touched on the dispatcher thread, while this method runs on a
            // pool thread.
            Utils.execInDispatcher(() => loadEula(eulaStream));
        }


        private Stream getEULAFromUrl(string eulaUrl)
        {  
            Downloader downloader = new Downloader(_cancellator.Token);
            // A false result becomes null, which makes the caller fall back to the embedded
            // resource.
            if (!downloader.request(eulaUrl, null))
            {
                return null;
            }

            return downloader.OutputStream;            
            
        }
    }
}
