using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace InstallerLogic
{
    /// <summary>
    /// Texts of the installer, filled by initialize from the product's strings resource; the
    /// XAML reads them through x:Static, so they are public.
    /// </summary>
    public static class Strings
    {
        #region Properties

        public static string accept { get; private set; }
        public static string decline { get; private set; }
        public static string enable { get; private set; }
        public static string disable { get; private set; }
        public static string cancel { get; private set; }
        public static string eulaUrl { get; private set; }
        public static string cepRes { get; private set; }
        public static string mbString { get; private set; }
        public static string mainDescription { get; private set; }
        public static string downloadProgress { get; private set; }
        public static string downloadingTitle { get; private set; }
        public static string installingTitle { get; private set; }
        public static string installingDesc { get; private set; }
        public static string errorDownloadTitle { get; private set; }
        public static string errorDownloadDesc { get; private set; }
        public static string errorDownloadMessage { get; private set; }
        public static string downloadManually { get; private set; }
        public static string errorInstallTitle { get; private set; }
        public static string errorInstallDesc { get; private set; }
        public static string showInExplorer { get; private set; }
        public static string errorUnsupportedOsTitle { get; private set; }
        public static string errorUnsupportedOsDesc { get; private set; }
        public static string learnMore { get; private set; }
        public static string exitButton { get; private set; }
        public static string errorLegacyOsTitle { get; private set; }
        public static string errorLegacyOsDesc { get; private set; }
        public static string errorLegacyOsDescExtra { get; private set; }
        public static string quitInstallBtnOk { get; private set; }
        public static string quitInstallTitle { get; private set; }
        public static string quitInstallDesc { get; private set; }
        public static string quitDownloadTitle { get; private set; }
        public static string quitDownloadDesc { get; private set; }
        public static string quitDownloadBtnQuit { get; private set; }
        public static string quitDownloadBtnStay { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads &lt;strings&gt;&lt;string name="..."&gt;text&lt;/string&gt;&lt;/strings&gt;; a name
        /// without a property is skipped.
        /// </summary>
        internal static void initialize()
        {
            var resource = ProductResources.StringsResource;
            if (resource == null)
                return;

            using (var stream = Application.GetResourceStream(resource).Stream)
            {
                foreach (var element in XDocument.Load(stream).Root.Elements("string"))
                {
                    var property = typeof(Strings).GetProperty((string)element.Attribute("name"), BindingFlags.Public | BindingFlags.Static);
                    property?.SetValue(null, element.Value);
                }
            }
        }

        #endregion Methods
    }
}
