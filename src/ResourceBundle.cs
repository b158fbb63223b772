/*
 * An abstract set of product-specific values: identifiers, names, server URLs, image and strings
 * resources, the registry root and report parameter names. Each product subclasses it and must
 * supply the abstract members, while the virtual members give defaults. Several values are
 * templates with placeholders in braces, such as {WebDomain} and {WiCode}.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace InstallerLogic
{
    internal abstract class ResourceBundle
    {
        internal abstract string ApplicationId { get; }
        internal abstract string ApplicationName  { get; }
        internal virtual string ApplicationTitleUpper { get { return ApplicationName.ToUpper(); } }
        internal virtual string ApplicationTitleFmt { get { return "{ApplicationName}"; } }
        internal abstract string ReportServerUrl { get; }
        internal abstract string DownloadRequestUrl { get; }
        internal abstract Uri MainImageResource { get; }
        internal virtual Uri StringsResource { get { return null; } }
        internal virtual string WiConfigUrl { get { return "https://account.{WebDomain}/api/v1/webinstaller/config/{WiCode}"; } }
        internal abstract string SwpValueKeyName { get; }
        internal virtual string CepLearnMoreLink { get { return "https://www.northwind.example/support/pcep/"; } }
        /// <summary>
        /// Names of the report parameters; each call returns a new array, so a subclass can copy
        /// and extend the base list.
        /// </summary>
        internal virtual string[] getReportParametersWithValues() { return new string[] {
            "channel",
            "source",
            "x-source",
            "utm_source",
            "ctm_source",
            "utm_medium",
            "ctm_medium",
            "utm_campaign",
            "ctm_campaign",
            "url_ref",
            "urlref" }; }
        internal virtual string RegistrySettingsRoot { get { return "SOFTWARE\\Northwind"; } }
        internal virtual string ManualDownloadUrl { get { return null; } }
        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        internal virtual string[] TrustedDomains { get { return null; } }
        internal abstract void updateContextValues(InstallContext ctx);
    }
}
