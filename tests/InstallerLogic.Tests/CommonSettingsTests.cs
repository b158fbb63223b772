using Microsoft.Win32;
using Xunit;

namespace InstallerLogic.Tests
{
    public class CommonSettingsTests
    {
        /// <summary>
        /// Lists every value the test writes, so the finally block removes them even when an assert
        /// fails.
        /// </summary>
        private static readonly string[] ValueNames = { "locale", "wi-code", "ExtendedLogging", "keep-files" };

        [Fact]
        public void valuesAreReadUnderTheOptionNamesWithoutDashes()
        {
            // Writes to the real current-user hive, which is why parallel test runs are disabled.
            using (var key = Registry.CurrentUser.CreateSubKey(ProductResources.RegistrySettingsCommon))
            {
                key.SetValue("locale", "fr-FR");
                key.SetValue("wi-code", "XYZ");
                key.SetValue("ExtendedLogging", 1);
                key.SetValue("keep-files", "sometimes");
            }
            try
            {
                var settings = new CommonSettings();

                Assert.Equal("fr-FR", settings.UseLocale.Value);
                Assert.Equal("XYZ", settings.WiCode.Value);
                Assert.True(settings.ExtendedLogging.Value);
                // web-domain is never written, so it is absent rather than defaulted.
                Assert.False(settings.WebDomain.Exists);
                Assert.Null(settings.WebDomain.Value);
                // A value that doesn't convert counts as present, with the type's default.
                Assert.True(settings.KeepInstalledFiles.Exists);
                Assert.False(settings.KeepInstalledFiles.Value);
            }
            finally
            {
                using (var key = Registry.CurrentUser.CreateSubKey(ProductResources.RegistrySettingsCommon))
                {
                    foreach (var name in ValueNames)
                        key.DeleteValue(name, false);
                }
            }
        }
    }
}
