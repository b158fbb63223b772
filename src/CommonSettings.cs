/*
 * Loads installer settings from a per-user registry key and copies any that are set into
 * App.Context. RegistrySettings.loadValues opens the key named by RegistryKeyName, creating it if
 * needed, and uses reflection to find each instance property of type RegValueReader<T>, asking
 * each one to read its value. CommonSettings runs this in its constructor, so its readers are
 * filled as soon as it is built. Each reader takes its value name from an option string with the
 * leading dashes removed, so command-line options and registry values share names.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace InstallerLogic
{
    internal class RegistrySettings
    {
        internal virtual string RegistryKeyName { get { return ProductResources.RegistrySettingsCommon; } }

        protected virtual void loadValues()
        {
            // Public and non-public instance properties are both searched so that internal reader
            // properties are found, and GetType() gives the runtime type, so a subclass's readers
            // are included.
            var props = GetType().GetProperties(
                                            BindingFlags.Public |
                                            BindingFlags.NonPublic |
                                            BindingFlags.Instance);
            using(var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryKeyName))
            {
                foreach(var prop in props)
                {
                    Type type = prop.PropertyType;
                    // Only properties typed as a closed RegValueReader<> qualify; other
                    // properties, even other IValueReader types, are skipped.
                    if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(RegValueReader<>))
                    {
                        var reader = prop.GetValue(this) as IValueReader;    
                        if(reader != null)
                            reader.loadValue(key);
                    }
                }
            }
        }
    }

    internal class CommonSettings : RegistrySettings
    {
        internal RegValueReader<bool> ExtendedLogging { get; } = new RegValueReader<bool>("ExtendedLogging");
        internal RegValueReader<string> UseLocale { get; } = new RegValueReader<string>(CommonDefines.ARG_LOCALE);
        internal RegValueReader<string> WiCode { get; } = new RegValueReader<string>(CommonDefines.ARG_WI_CODE);
        internal RegValueReader<string> WebDomain { get; } = new RegValueReader<string>(CommonDefines.ARG_WEB_DOMAIN);
        internal RegValueReader<string> UseVersion { get; } = new RegValueReader<string>(CommonDefines.ARG_USE_VERSION);
        internal RegValueReader<string> WindowsVersion { get; } = new RegValueReader<string>(CommonDefines.ARG_WINDOWS_VERSION);
        internal RegValueReader<string> UrlRef { get; } = new RegValueReader<string>(CommonDefines.ARG_URL_REF);
        internal RegValueReader<bool> KeepInstalledFiles { get; } = new RegValueReader<bool>(CommonDefines.ARG_KEEP_INSTALLED_FILES);
        
        internal CommonSettings()
        {
            try
            {
                // Any registry or reflection exception is logged and swallowed, and readers not
                // yet reached keep Exists false and their default values.
                loadValues();
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("Failed to load values from registry: {0}", ex));
            }
        }

        internal void updateContextValues()
        {
            // note: Context must be initialzied
            if(!string.IsNullOrEmpty(UseLocale.Value))
            {
                var ci = Utils.findCulture(UseLocale.Value);
                if(ci != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                    App.Context["Locale"] = Utils.getLocale(ci, asShortName: true);
                }
            }

            // Unlike CommandLine, which stores a VersionWrap, this stores ProductVersion as the
            // raw string.
            if(!string.IsNullOrEmpty(WiCode.Value))
            {
                App.Context["WiCode"] = WiCode.Value;
            }

            if (!string.IsNullOrEmpty(WebDomain.Value))
            {
                App.Context["WebDomain"] = WebDomain.Value;
            }

            if (!string.IsNullOrEmpty(UseVersion.Value))
            {
                App.Context["ProductVersion"] = UseVersion.Value;
            }

            if(!string.IsNullOrEmpty(WindowsVersion.Value))
            {
                App.Context["OsVersion"] = WindowsVersion.Value;
            }

            if(!string.IsNullOrEmpty(UrlRef.Value))
            {
                App.Context["UrlRef"] = UrlRef.Value;
            }
        }
    }

    internal class RegValueReader<T> : IValueReader where T : IConvertible
    {
        internal string Name { get; private set; }

        internal bool Exists { get; private set; }
        internal T Value { get; private set; }

        internal RegValueReader(string name)
        {
            // remove dashes
            int i;
            // Counts the leading '-' characters, so "--wi-code" becomes the value name "wi-code";
            // dashes inside the name are kept.
            for(i = 0; name[i] == '-'; i++) ;
            Name = name.Substring(i);
        }

        public void loadValue(Microsoft.Win32.RegistryKey regKey)
        {
            var regVal = regKey.GetValue(Name);
            if(regVal != null)
            {
                Exists = true;
                try
                {
                    // Convert.ChangeType turns a stored string or DWORD into T; for bool, a string
                    // must be "True" or "False", and a DWORD 1 becomes true. A failed conversion
                    // still leaves Exists true, with Value at default(T), false or null.
                    Value = (T)Convert.ChangeType(regVal, typeof(T));
                }
                catch
                {
                    //ignore
                    Value = default(T);
                }
            }
        }
    }
}
