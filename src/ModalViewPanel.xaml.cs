/*
 * Code-behind for a modal panel with a product image, a title, two descriptions and two buttons.
 * The buttons call whatever actions a show method stored in two fields, so one panel can serve
 * different messages. showLegacyOsMessage sets those actions and texts, then resizes the content
 * so the last description fits.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Timers;
using Microsoft.Win32;

namespace InstallerLogic
{
    /// <summary>
    /// Interaction logic for ModalViewPanel.xaml
    /// </summary>
    public partial class ModalViewPanel: ViewPanel
    {
        private Action _defaultBtnAction;
        private Action _secondaryBtnAction;

        public ModalViewPanel(): base()
        {
            InitializeComponent();

            initProductDependentProperties();
        }

        private void initProductDependentProperties()
        {
            try
            {
                // An image load failure is logged and leaves the panel without its image instead
                // of failing construction.
                _image.Source = ProductResources.MainImage;
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("ModalViewPanel: Filed to itinialize product dependent properties: {0}", ex));
            }
        }

        #region Handlers
        private void defaultBtnClick(object sender, RoutedEventArgs e)
        {
            // A click before any show method has set an action does nothing.
            if(_defaultBtnAction != null)
                _defaultBtnAction();
        }
        private void secondaryBtnClick(object sender, RoutedEventArgs e)
        {
            if(_secondaryBtnAction != null)
                _secondaryBtnAction();
        }
        #endregion Handlers

        #region Modal Types
        internal void showLegacyOsMessage(string rejectDetailsUrl, Uri downloadUrl)
        {
            // The OK button returns to the main panel and starts downloading the installer from
            // downloadUrl.
            _defaultBtnAction = () =>
            {
                App.MainWnd.showMainPanel();
                App.Logic.performDownloadInstaller(downloadUrl);
            };
            if (string.IsNullOrEmpty(rejectDetailsUrl))
            {
                // With no details URL the Learn More button is hidden, and its action stays as it
                // was.
                _secondaryBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                _secondaryBtnAction = () =>
                {
                    Utils.openLink(rejectDetailsUrl);
                };
            }

            _defaultBtn.Content = Strings.quitInstallBtnOk;
            _secondaryBtn.Content = Strings.learnMore;

            _title.Text = Utils.expandString(Strings.errorLegacyOsTitle);
            _descMain.Text = Utils.expandString(Strings.errorLegacyOsDesc);
            _descExtra.Text = Utils.expandString(Strings.errorLegacyOsDescExtra);

            updateContentContainerSize();
        }

        private void updateContentContainerSize()
        {
            // detect desired size properly
            _content.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring at infinite size, then arranging at the desired size, forces a layout pass
            // so the ActualHeight values below are current.
            _content.Arrange(new Rect(new System.Windows.Point(), _content.DesiredSize));
            UpdateLayout();

            // If the extra description is taller than row 3 of the grid, the content grows by the
            // difference; for example, 60 px of text in a 40 px row adds 20 px.
            var InvalidLabelBottomMargin = _descExtra.ActualHeight - _contentGrid.RowDefinitions[3].ActualHeight;
            if(InvalidLabelBottomMargin > 0)
            {
                _content.Height += InvalidLabelBottomMargin;
                UpdateLayout();
            }
        }
        #endregion Modal Types
    }
}
