/*
 * Supplies one product's values for ResourceBundle: its id, name, report and download URLs, pack
 * URIs for the image and strings inside the InstallerLogic assembly, a manual download page and
 * the registry value name. It keeps the base defaults for the members it does not override.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

namespace InstallerLogic
{
    internal class ToolboxBundle : ResourceBundle
    {
        internal override string ApplicationId { get { return "Toolbox"; } }
        internal override string ApplicationName { get { return "Northwind Toolbox"; } }
        internal override string ReportServerUrl { get { return "https://reportus.northwind.example/toolbox/events_installer"; } }
        /// <summary>
        /// A query template whose placeholders in braces, including the formatted
        /// {OsVersion:D.D.?D}, stay unexpanded in this string.
        /// </summary>
        internal override string DownloadRequestUrl { get { return "https://toolbox.{WebDomain}/api/v1/product_permissions?os={OsName}&os_type={OsType}&os_version={OsVersion:D.D.?D}&product_version={ProductVersion}&product={ProductType}&pack_identifier={ProductPack}&product_locale={Locale}&license_type={LicenseType}"; } }
        internal override Uri MainImageResource { get { return new Uri("pack://application:,,,/InstallerLogic;component/Toolbox/toolbox.png", UriKind.Absolute); } }
        internal override Uri StringsResource { get { return new Uri("pack://application:,,,/InstallerLogic;component/Toolbox/ToolboxStrings.xml", UriKind.Absolute); } }
        internal override string ManualDownloadUrl { get { return "https://www.northwind.example/directdownload/toolbox-installer-error/"; } }
        internal override string SwpValueKeyName { get { return "value"; } }
        
        internal override string[] getReportParametersWithValues()
        {
            // Copies the base list and appends three names, so the result holds the base's eleven
            // entries plus pdb, cep and eula.
            var paramsList = new List<string>(base.getReportParametersWithValues());
            paramsList.AddRange(new [] {
                "pdb",
                "cep",
                "eula"});
            return paramsList.ToArray();
        }

        /// <summary>
        /// Left empty, so this product adds nothing to the install context.
        /// </summary>
        internal override void updateContextValues(InstallContext ctx)
        {
        }
	}
}
