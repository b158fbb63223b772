/*
 * Holds the log file and log mutex names and the command-line option strings. CommandLine matches
 * these strings exactly, with case, and CommonSettings also uses them as registry value names
 * after stripping the leading dashes.
 */
using System.Windows;
using System.Windows.Controls;
      
namespace InstallerLogic
{
    internal class CommonDefines
    {
        internal const string LOG_FILENAME   = "northwind_inst.log";
        internal const string LOG_MUTEX_NAME = @"Northwind-INST-Log-Mutex";

        internal const string ARG_CLEAR = @"--clear";
        internal const string ARG_REFERRAL_ID = @"--referral-id";
        internal const string ARG_WRAPPER_FILE = @"--wrapper-fn";
        internal const string ARG_WI_CODE = @"--wi-code";
        internal const string ARG_WEB_DOMAIN = "--web-domain";
        internal const string ARG_USE_VERSION = @"--use-version";
        internal const string ARG_WINDOWS_VERSION = @"--windows-version";
        internal const string ARG_LOCALE = @"--locale";
        internal const string ARG_SILENT = @"--silent";
        internal const string ARG_SHOW_GUI = @"--show-gui";
        internal const string ARG_VERBOSE = @"--verbose";
        internal const string ARG_CEP_OFF = @"--cep-off";
        internal const string ARG_URL_REF = @"--url-ref";
        /// <summary>
        /// The keep-files switch is read both as a command-line flag and, through CommonSettings,
        /// as a registry bool named keep-files.
        /// </summary>
        internal const string ARG_KEEP_INSTALLED_FILES = @"--keep-files";
    }
}
