/*
 * Shows a rich-text agreement with accept and decline buttons. performTextLoad starts a background
 * task that tries to download the text from a URL and otherwise reads an embedded resource. The
 * stream is then handed to the UI dispatcher, where it is loaded as RTF, each {name} marker is
 * replaced with a value from App.Context, and the buttons are enabled. One cancellation token
 * source is shared by the task, the Downloader and cancel(). Subclasses react through the virtual
 * hooks at the end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Text.RegularExpressions;

namespace InstallerLogic
{
    /// <summary>
    /// Логика взаимодействия для TextViewPanel.xaml
    /// </summary>
    public partial class TextViewPanel : ViewPanel
    {
        /// <summary>
        /// The code never reassigns this source, so after cancel() every later load on this panel
        /// gets an already cancelled token.
        /// </summary>
        private CancellationTokenSource _cancellator = new CancellationTokenSource();

        public TextViewPanel()
        {
            InitializeComponent();
            // The buttons stay off until loadTextFromStream has shown the text, so the user cannot
            // answer before seeing it.
            _declineBtn.IsEnabled = _acceptBtn.IsEnabled = false;
        }

        private void acceptBtnClick(object sender, RoutedEventArgs e)
        {
            acceptButtonAction();
        }

        private void declineBtnClick(object sender, RoutedEventArgs e)
        {
            declineButtonAction();
        }

        private void loadTextFromStream(Stream eulaStream)
        {
            // restart for stream
            eulaStream.Position = 0;

            // hide throbber and show text box
            _throbber.Visibility = Visibility.Hidden;
            _eulaBox.Visibility = Visibility.Visible;

            // Loading into the selection puts the RTF at the empty caret. The stream is disposed
            // right after, so this method consumes it.
            _eulaBox.Selection.Load(eulaStream, DataFormats.Rtf);
            eulaStream.Dispose();

            TextRange range = new TextRange(_eulaBox.Document.ContentStart, _eulaBox.Document.ContentEnd);
            // This walks every context position. GetTextInRun gives text only when the next symbol
            // is text, and empty positions are skipped.
            for (TextPointer pointer = range.Start.GetInsertionPosition(LogicalDirection.Forward); pointer != null; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                int startIndex = 0;
                // get next text for rich text box
                string text = pointer.GetTextInRun(LogicalDirection.Forward);

                if (String.IsNullOrWhiteSpace(text))
                    continue;

                // create regular experssion for find parameter markers
                Regex paramRegex = new Regex(@"\{([^0-9][^\}]+)\}");

                // trying to find marker in current text piece
                var match = paramRegex.Match(text, startIndex);

                // while parameter marker is detected take this marker as new and update corresponding text and trying to find next one
                while (match != null && match.Success)
                {
                    startIndex = match.Index + match.Length;

                    // Group 1 is the name inside the braces: "{AppName}" gives "AppName". "{0}"
                    // does not match because the first character must not be a digit, and "{A}"
                    // does not match because at least two characters are needed.
                    if (match.Groups.Count > 1)
                    {
                        String paramName = match.Groups[1].Value;

                        // On a null or empty value the marker stays as it is, and the search goes
                        // on past it using startIndex from above.
                        String paramStr = App.Context.getParameterString(paramName);

                        if (!String.IsNullOrEmpty(paramStr))
                        {
                            // here we try to replace found marker text with parameter value
                            int globalIndex = match.Groups[0].Index;
                            int length = match.Groups[0].Length;

                            // The match index is an offset within this run, so it is moved from
                            // the pointer into a document position.
                            TextPointer startPos = pointer.GetPositionAtOffset(globalIndex, LogicalDirection.Forward);
                            TextPointer endPos = startPos.GetPositionAtOffset(length, LogicalDirection.Forward);
                            TextRange paramTextRange = new TextRange(startPos, endPos);

                            paramTextRange.Text = paramStr;

                            // need correct index because text now has another value
                            startIndex = match.Index + paramStr.Length;
                        }
                    }

                    // The text is read again because the replacement changed the run. For
                    // "{AppName} setup" replaced by "Foo", startIndex becomes 0+3=3, and the
                    // search resumes in "Foo setup" at 3.
                    text = pointer.GetTextInRun(LogicalDirection.Forward);

                    // text was replaced search has done
                    if (startIndex >= text.Length)
                        break;

                    match = paramRegex.Match(text, startIndex);
                }
            }

            TextPointer pos = range.Start.GetInsertionPosition(LogicalDirection.Forward);
            // The selection is collapsed to the document start, so nothing is left selected.
            _eulaBox.Selection.Select(pos, pos);

            // enable buttons
            _declineBtn.IsEnabled = _acceptBtn.IsEnabled = true;
        }

        internal String AcceptButtonTitle
        {
            get { return _acceptBtn.Content as String; }
            set { _acceptBtn.Content = value; }
        }

        internal String DeclineButtonTitle
        {
            get { return _declineBtn.Content as String; }
            set { _declineBtn.Content = value; }
        }

        internal void cancel()
        {
            try
            {
                // An exception from a cancellation callback is logged here instead of reaching the
                // caller.
                _cancellator.Cancel(true);
            }
            catch (Exception e)
            {
                Logging.LogExt(String.Format("Unexpected error on cancel webRequest: {0}", e));
            }
        }

        protected void performTextLoad(String url, String embedResource)
        {
            // The token stops the task only if it is already cancelled when the task is scheduled.
            // Any download stops through the Downloader's own token.
            Task.Run(() => processTextLoading(url, embedResource), _cancellator.Token);
        }

        private void processTextLoading(String url, String embedResource)
        {
            Stream textStream = null;

            if (!String.IsNullOrEmpty(url))
                textStream = getStreamFromUrl(url);

            if (textStream != null)
            {
                // These hooks run on the background thread, not the dispatcher.
                onTextFromUrlFound(true);
            }
            else
            {
                onTextFromUrlFound(false);
                // new Uri needs an absolute URI here.
                textStream = Application.GetResourceStream(new Uri(embedResource)).Stream;

            }
            // WPF controls may only be touched on their dispatcher thread.
            Utils.execInDispatcher(() => { loadTextFromStream(textStream); });
        }

        private Stream getStreamFromUrl(String url)
        {
            Downloader downloader = new Downloader(_cancellator.Token);
            // If the request fails, this returns null and the caller uses the embedded resource.
            if (!downloader.request(url))
                return null;

            return downloader.OutputStream;
        }

        private void performLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            onLinkClicked(e.Uri.AbsoluteUri);
        }

        /// <summary>
        /// By default these hooks do nothing; subclasses override them to react to the buttons, the
        /// text source and link clicks.
        /// </summary>
        virtual protected void acceptButtonAction() { }
        virtual protected void declineButtonAction() { }
        virtual protected void onTextFromUrlFound(bool found) { }
        virtual protected void onLinkClicked(String url) { }
    }
}
