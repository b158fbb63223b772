/*
 * Parses the installer's command-line arguments into read-only properties, and later copies the
 * ones that were given into App.Context. The constructor walks the array once. Flags set a
 * boolean, and value options take the next element through tryGetNextArg, which also moves the
 * loop index so that value is not read again as an option. Unknown arguments are ignored, and a
 * repeated option keeps its last value. updateContextValues needs App.Context to exist already,
 * and it writes a key only when its source was supplied, except the two boolean keys, which it
 * always writes.
 */
namespace InstallerLogic
{
    internal class CommandLine
    {
        internal string[] RawArgs { get; private set; }
        
        internal string LocaleName { get; private set; }
        internal bool Silent { get; private set; }
        internal bool CepOff { get; private set; }
        internal bool ShowGUI { get; private set; }
        internal string WrapperFilename { get; private set; }
        internal string WiCode { get; private set; }
        internal string UrlRef { get; private set; }
        internal VersionWrap UseVersion { get; private set; }
        internal string WindowsVersion { get; private set; }
        internal bool KeepInstalledFiles { get; private set; }
        internal string WebDomain { get; private set; }

        internal CommandLine(string[] args)
        {
            RawArgs = args;
            // Example: {"--locale","de","--silent"} sets LocaleName to "de" at i=0, tryGetNextArg
            // moves i to 1, the loop moves it to 2, and Silent is set there.
            for(int i = 0; i < RawArgs.Length; i++)
            {
                string arg = RawArgs[i];
                switch(arg)
                {
                    case CommonDefines.ARG_LOCALE:
                    {
                        LocaleName = tryGetNextArg(ref i);
                        break;
                    }
                    case CommonDefines.ARG_SILENT:
                    {
                        Silent = true;
                        break;
                    }
                    case CommonDefines.ARG_CEP_OFF:
                    {
                        CepOff = true;
                        break;
                    }
                    case CommonDefines.ARG_URL_REF:
                    {
                        UrlRef = tryGetNextArg(ref i);
                        break;
                    }
                    case CommonDefines.ARG_SHOW_GUI:
                    {
                        ShowGUI = true;
                        break;
                    }
                    case CommonDefines.ARG_USE_VERSION:
                    {
                        UseVersion = VersionWrap.fromString(tryGetNextArg(ref i));
                        break;
                    }
                    case CommonDefines.ARG_WINDOWS_VERSION:
                    {
                        WindowsVersion = tryGetNextArg(ref i);
                        break;
                    }
                    case CommonDefines.ARG_WEB_DOMAIN:
                    {
                        // A trailing --web-domain with no value gives null, which becomes an empty
                        // string; WebDomain changes only when ProductResources.isTrustedDomain
                        // accepts the value, otherwise it keeps null or an earlier accepted value.
                        var domain = tryGetNextArg(ref i) ?? "";

                        if (ProductResources.isTrustedDomain(domain))
                            WebDomain = domain;

                        break;
                    }
                    case CommonDefines.ARG_WI_CODE:
                    {
                        WiCode = tryGetNextArg(ref i);
                        break;
                    }
                    case CommonDefines.ARG_WRAPPER_FILE:
                    {
                        WrapperFilename = tryGetNextArg(ref i);
                        break;
                    }
                    case CommonDefines.ARG_KEEP_INSTALLED_FILES:
                    {
                        KeepInstalledFiles = true;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the element after index and moves index onto it, so the caller's loop skips the
        /// value it consumed; at the end of the array it returns null and leaves index unchanged.
        /// </summary>
        private string tryGetNextArg(ref int index)
        {
            if(index + 1 < RawArgs.Length)
            {
                return RawArgs[++index];
            }
            return null;
        }

        internal void updateContextValues()
        {
            // note: Context must be initialzied

            if(!string.IsNullOrEmpty(LocaleName))
            {
                // An unknown culture name gives null, so a bad locale is skipped.
                var ci = Utils.findCulture(LocaleName);
                if(ci != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                    // The culture is applied to both formatting and UI lookup on the current
                    // thread, and the Locale key gets the short form of the name from
                    // Utils.getLocale.
                    App.Context["Locale"] = Utils.getLocale(ci, asShortName: true);
                }
            }
            if(UseVersion != null)
            {
                App.Context["ProductVersion"] = UseVersion;
            }

            if (WebDomain != null)
            {
                App.Context["WebDomain"] = WebDomain;
            }

            if(!string.IsNullOrEmpty(WindowsVersion))
            {
                App.Context["OsVersion"] = WindowsVersion;
            }

            // Written every time: without --cep-off IsSendCepSet is true, and without --show-gui
            // ShowInstallerGUI is false.
            App.Context["IsSendCepSet"] = !CepOff;
            App.Context["ShowInstallerGUI"] = ShowGUI;

            // An explicit --wi-code wins. Only when it is absent is a code taken from the wrapper
            // filename, and an empty result from Utils.getCodeFromFilename leaves WiCode unset.
            if(!string.IsNullOrEmpty(WiCode))
            {
                App.Context["WiCode"] = WiCode;
            }
            else if(!string.IsNullOrEmpty(WrapperFilename))
            {
                var wiCode = Utils.getCodeFromFilename(WrapperFilename);
                if(!string.IsNullOrEmpty(wiCode))
                {
                    App.Context["WiCode"] = wiCode;
                }
            }

            if (!string.IsNullOrEmpty(UrlRef))
            {
                App.Context["UrlRef"] = UrlRef;
            }
        }
    }
}
