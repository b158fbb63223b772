using System;
using System.Linq;
using System.Windows.Media.Imaging;

namespace InstallerLogic
{
    /// <summary>
    /// The product's resources as the rest of the installer reads them, taken from its bundle.
    /// </summary>
    internal static class ProductResources
    {
        private static readonly ResourceBundle _bundle = new ToolboxBundle();

        #region Properties

        internal static string ApplicationId { get { return _bundle.ApplicationId; } }
        internal static string ApplicationName { get { return _bundle.ApplicationName; } }
        internal static string ApplicationTitleFmt { get { return _bundle.ApplicationTitleFmt; } }
        internal static string ReportServerUrl { get { return _bundle.ReportServerUrl; } }
        internal static string DownloadRequestUrl { get { return _bundle.DownloadRequestUrl; } }
        internal static string WiConfigUrl { get { return _bundle.WiConfigUrl; } }
        internal static Uri StringsResource { get { return _bundle.StringsResource; } }
        internal static string ManualDownloadUrl { get { return _bundle.ManualDownloadUrl; } }
        internal static string CepLearnMoreLink { get { return _bundle.CepLearnMoreLink; } }
        internal static string RegistrySettingsCommon { get { return _bundle.RegistrySettingsRoot; } }
        internal static BitmapImage MainImage { get { return new BitmapImage(_bundle.MainImageResource); } }
        internal static string EulaUrl { get { return Strings.eulaUrl; } }
        internal static string EulaResource { get { return "pack://application:,,,/InstallerLogic;component/Toolbox/eula.rtf"; } }

        #endregion Properties

        #region Methods

        internal static string[] getReportParametersWithValues()
        {
            return _bundle.getReportParametersWithValues();
        }

        /// <summary>
        /// Without a list of trusted domains any non-empty domain is trusted; with one, the domain
        /// must be in it, compared without case.
        /// </summary>
        internal static bool isTrustedDomain(string domain)
        {
            var trustedDomains = _bundle.TrustedDomains;
            if (trustedDomains == null)
                return !string.IsNullOrEmpty(domain);

            return trustedDomains.Any(x => string.Equals(x, domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Needs App.Context.
        /// </summary>
        internal static void updateContextValues()
        {
            App.Context["ApplicationName"] = ApplicationName;
            _bundle.updateContextValues(App.Context);
        }

        #endregion Methods
    }
}
