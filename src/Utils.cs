/*
 * Provides static helpers for the installer: queueing work on the WPF dispatcher, expanding
 * {name:format} templates through App.Context, hashing, OS and assembly version lookup,
 * culture-to-locale mapping, and size and file-name parsing. It also runs shell actions. getHwid
 * builds a machine id by trying a disk serial (Windows drive, then two WMI association queries
 * through getFromWmi), then a BIOS serial, then the registry MachineGuid, and hashes the first
 * non-empty one with getSha256. The OS version and the machine id are computed once and cached in
 * static fields. Lookup failures are logged and turned into null or a fallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Globalization;

namespace InstallerLogic
{
    internal class Utils
    {
        /// <summary>
        /// Filled by the first getOsVersion call and returned unchanged afterwards.
        /// </summary>
        private static VersionWrap _osVersion = null;
        /// <summary>
        /// Null means not yet computed; after the first getHwid call it holds a SHA-256 hex string.
        /// </summary>
        private static string _hwid = null;
        /// <summary>
        /// Serialises the first computation of _hwid so that concurrent callers get a single value.
        /// </summary>
        private static object _hwIdGuard = new object();

        /// <summary>
        /// The sequential Unicode layout mirrors the native OSVERSIONINFOEXW structure field by
        /// field so that RtlGetVersion can fill it in place; reordering or resizing a field shifts
        /// everything after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the marshalled size of the structure before the call; getOsVersion sets it
            /// with Marshal.SizeOf.
            /// </summary>
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;
            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal short SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        /// <summary>
        /// Returns an NTSTATUS code, which is zero on success; getOsVersion treats any other value
        /// as a failure.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError=true, CharSet = CharSet.Unicode)]
        internal static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        #region shell32 commands

        /// <summary>
        /// Returns a PIDL for a full path, or IntPtr.Zero when the path cannot be resolved.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPath([In][MarshalAs(UnmanagedType.LPWStr)] string pszPath);

        [DllImport("shell32.dll")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, uint dwFlags);

        /// <summary>
        /// Returns the number of characters written, or 0 on failure; getHddId uses only the drive
        /// prefix of the result.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetSystemWindowsDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, int size);

        #endregion

        //метод выполнения действия в диспетчере
        internal static bool execInDispatcher(Action action)
        {
            // Without a running Application there is no dispatcher to queue on, so the action is
            // dropped and false tells the caller that it will not run.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                // BeginInvoke queues the action and returns at once, so true means scheduled, not
                // finished.
                Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                return true;
            }
            return false;
        }

        //выполнение действия с задержкой
        private static void performDelayedAction(TimeSpan delay, Action action)
        {
            // A DispatcherTimer binds to the dispatcher of the thread that creates it, which is
            // why the overload below creates the timer from inside a dispatched action.
            DispatcherTimer tm = new DispatcherTimer { Interval = delay };
            // Stopping the timer inside Tick makes it fire once; without the Stop call the action
            // would repeat every interval.
            tm.Tick += (object s, EventArgs e) =>{ tm.Stop(); action(); };
            tm.Start();
        }

        //метод выполнения действия в диспетчере с задержкой
        internal static bool execInDispatcher(int msDelay, Action action)
        {
            // Creating the timer inside the queued action puts it on the application dispatcher
            // thread; for example, msDelay 500 runs the action about half a second after the
            // queued call is processed. Returns false, with nothing scheduled, when there is no
            // Application.
            return execInDispatcher(()=>{ performDelayedAction(TimeSpan.FromMilliseconds(msDelay), action); });
        }

        //регулярное выражение для выделения подстановок
        private static Regex expandRegEx = new Regex(@"\{([^0-9][^\}]+)\}");

        //метод для подстановки значения параметров
        internal static string expandString(string template)
        {
            // Null or empty input gives an empty string rather than null.
            if (string.IsNullOrEmpty(template))
                return "";

            // The pattern matches only braces whose first inner character is not a digit and that
            // hold at least two characters, so string.Format slots such as {0} and one-letter
            // names such as {a} stay in the text unchanged.
            MatchCollection mt = expandRegEx.Matches(template);

            int lastPos = 0;
            string res = "";

            // The loop copies the text between matches and replaces each match. For example,
            // "Install {Name} now" keeps "Install ", replaces {Name}, and the tail " now" is added
            // after the loop.
            foreach (Match m in mt)
            {
                res += template.Substring(lastPos, m.Index - lastPos);
                lastPos = m.Index + m.Length;

                if(m.Groups.Count > 1)
                {
                    string nm = m.Groups[1].Value;

                    // The last colon splits the name from the format; for example, {Size:N0} gives
                    // name Size and format N0. A colon at index 0 does not split, and with no
                    // colon the format stays null.
                    int ind = nm.LastIndexOf(':');
                    string format = null;
                    if (ind > 0)
                    {
                        format = nm.Substring(ind + 1);
                        nm = nm.Substring(0, ind);
                    }

                    res += App.Context.getParameterString(nm, format);
                }
            }

            if(lastPos < template.Length)
            {
                res += template.Substring(lastPos);
            }

            return res;
        }

        //метод для вычисления MD5
        internal static string getMd5(string value)
        {
            // Hashes the UTF-8 bytes and writes the result as 32 uppercase hex digits, whereas
            // getSha256 below uses lowercase.
            using (MD5 md5 = MD5.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(value);
                byte[] hashBytes = md5.ComputeHash(data);

                return string.Join("", hashBytes.Select(x => x.ToString("X2")));
            }
        }

        internal static bool toBoolean(object objB, bool defaultVal = false)
        {
            try
            {
                // Convert.ToBoolean gives false for null, parses "true" and "False" strings, and
                // treats non-zero numbers as true. A string such as "1" or "yes" throws
                // FormatException, so defaultVal is returned.
                return Convert.ToBoolean(objB);
            }
            catch
            {
                return defaultVal;
            }
        }

        public static VersionWrap getOsVersion()
        {
            // The version is computed on the first call only; later calls return the cached value
            // even when it came from the Environment fallback.
            if(_osVersion == null)
            {
                RegistryKey rkey = null;
                try
                {
                    rkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

                    // The UBR registry value supplies the fourth version part; a missing or
                    // non-int value gives 0.
                    int revision = (rkey.GetValue("UBR") as int?) ?? 0;

                    OSVERSIONINFOEX osInfo = new OSVERSIONINFOEX();
                    // RtlGetVersion needs the size field set to the marshalled size before it
                    // fills the structure.
                    osInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

                    // The version is read from ntdll, so the numbers come from the running system
                    // rather than from a compatibility-adjusted API. On failure the status is
                    // logged and the registry values are tried next.
                    int res = RtlGetVersion(ref osInfo);
                    if (res != 0)
                    {
                        Logging.Log(string.Format("Failed to read OS version: {0}", res));
                    }
                    else
                    {
                        _osVersion = new VersionWrap(osInfo.MajorVersion, osInfo.MinorVersion, osInfo.BuildNumber, revision);
                    }

                    // The registry fallback needs CurrentMajorVersionNumber; when that value is
                    // absent, nothing is built here and the Environment fallback below applies.
                    // CurrentBuild is a string, so an unparsable value leaves the build at 0.
                    if(_osVersion == null)
                    {
                        //в некоторых OS ноль
                        int? major = rkey.GetValue("CurrentMajorVersionNumber") as int?;
                        if (major != null)
                        {
                            int build;
                            int.TryParse(rkey.GetValue("CurrentBuild") as string, out build);

                            _osVersion = new VersionWrap(major.Value,
                                                        (rkey.GetValue("CurrentMinorVersionNumber") as int?) ?? 0,
                                                        build,
                                                         revision);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from GetValue when the key could not be opened,
                    // is logged, and the method still ends with the fallback below.
                    Logging.Log(string.Format("Failed to get OS version: {0}", ex));
                }
                finally
                {
                    rkey?.Dispose();
                }

                if(_osVersion == null)
                {
                    // Last resort, so getOsVersion never returns null.
                    _osVersion = new VersionWrap(Environment.OSVersion.Version);
                }
            }
            return _osVersion;
        }

        internal static string makeArgumentsString(List<string> args)
        {
            // Arguments containing a space are wrapped in double quotes, and all arguments are
            // joined with single spaces. For example, ["/S", "C:\Program Files\App"] gives /S
            // "C:\Program Files\App".
            List<string> res = new List<string>(args.Count);
            foreach (string arg in args)
            {
                if (arg.Contains(" "))
                {
                    res.Add("\"" + arg + "\"");
                }
                else
                {
                    res.Add(arg);
                }
            }

            return string.Join(" ", res);
        }

        internal static string objectToString(object value, string format)
        {
            // value must be non-null because GetType is called on it.
            Type t = value.GetType();

            // First looks for an instance toString(string) of any visibility, so VersionWrap's
            // internal toString(format) is used. Next it tries a public ToString(string) matched
            // ignoring case, as on int or DateTime. Otherwise the plain ToString() is used and the
            // format is dropped.
            MethodInfo info = t.GetMethod("toString", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new[] {typeof(string)}, null);
            if(info == null)
            {
                info = t.GetMethod("ToString", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance, null, new[]{typeof(string)}, null);
            }

            if(info == null)
            {
                return value.ToString();
            }
            
            return info.Invoke(value, new object[] { format }) as string;
        }

        internal static VersionWrap getAssemblyVersion()
        {
            //версия сборки - без лишних зпатых - от загрузочной exe до ссылок на библиотеки
            Assembly executingAssembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly returns null when no managed entry point started the process, so
            // the assembly holding this code is used instead.
            if (executingAssembly == null)
                executingAssembly = Assembly.GetExecutingAssembly();

            return new VersionWrap(executingAssembly.GetName().Version);
        }

        internal static string getCurrentLocale(bool asShortName)
        {
            return getLocale(CultureInfo.CurrentUICulture, asShortName);
        }

        internal static string getOsLocale(bool asShortName)
        {
            return getLocale(CultureInfo.InstalledUICulture, asShortName);
        }

        internal static string getLocale(CultureInfo ci, bool asShortName)
        {
            // Short names are underscore locales such as ru_RU; the other form is a lower-case
            // code such as ru or pt-br.
            if(asShortName)
            {
                return cultureToShortName(ci);
            }

            return cultureToAbbreviation(ci);
        }

        /// <summary>
        /// Null for a name that no culture has, where GetCultureInfo throws.
        /// </summary>
        internal static CultureInfo findCulture(string name)
        {
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        internal static string cultureToShortName(CultureInfo ci)
        {
            // Maps by language only, so every region collapses to one locale: de-AT gives de_DE,
            // pt-PT gives pt_BR, and unlisted languages give en_US.
            string shortName = ci.TwoLetterISOLanguageName.ToLower();

            switch (shortName)
            {
                case "cs":
                    return "cs_CZ";
                case "de":
                    return "de_DE";
                case "es":
                    return "es_ES";
                case "fr":
                    return "fr_FR";
                case "it":
                    return "it_IT";
                case "ja":
                    return "ja_JP";
                case "ko":
                    return "ko_KR";
                case "pl":
                    return "pl_PL";
                case "ru":
                    return "ru_RU";
                case "pt":
                    return "pt_BR";
                case "zh":
                    {
                        // Chinese is the one case decided by the full culture name: zh-CN and
                        // zh-Hans give zh_CN, zh-TW and zh-Hant give zh_TW, and others such as
                        // zh-HK fall back to en_US.
                        string lng = ci.Name.ToLower();
                        switch (lng)
                        {
                            case "zh-cn":
                            case "zh-hans":
                                return "zh_CN";
                            case "zh-tw":
                            case "zh-hant":
                                return "zh_TW";
                            default:
                                return "en_US";
                        }
                    }
                default:
                    return "en_US";
            }
        }

        internal static string cultureToAbbreviation(CultureInfo ci)
        {
            string locale = ci.Name.ToLower();
            string language = ci.TwoLetterISOLanguageName.ToLower();

            // Listed languages return the bare two-letter code, and Portuguese always returns
            // pt-br. Chinese matches only the exact names zh-cn and zh-tw, which give zh-hans and
            // zh-hant; anything else gives en.
            switch (language)
            {
                case "cs":
                case "de":
                case "es":
                case "fr":
                case "it":
                case "ja":
                case "ko":
                case "pl":
                case "ru":
                    return language;
                case "pt":
                    return "pt-br";
                case "zh":
                    if (locale == "zh-cn")
                    {
                        return "zh-hans";
                    }
                    if (locale == "zh-tw")
                    {
                        return "zh-hant";
                    }
                    return "en";
                default:
                    return "en";
            }
        }



        internal static string getSizeString(long size)
        {
            // Zero returns null so that callers can leave the size out; any other value shows at
            // least 1 MB.
            if (size == 0)
                return null;

            const double mb = 1024d * 1024d;

            // For example, 3670016 bytes is 3.5 MB, and Math.Round rounds halves to even, giving
            // 4, while 2621440 bytes (2.5 MB) gives 2. Negative sizes fall below 1 and show as 1.
            double sizeMb = size / mb;
            if (sizeMb < 1)
                sizeMb = 1;

            // Strings.mbString is used as a composite format string, with the rounded megabytes as
            // argument {0}.
            return string.Format(Strings.mbString, (int)Math.Round(sizeMb));
        }

        internal static VersionWrap versionFromFilename(string filename)
        {
            string fn = Path.GetFileNameWithoutExtension(filename);

            // The unescaped dots match any single character. The first pattern wants three numbers
            // and a dash-separated fourth; for example, app-1.2.3-45 gives 1.2.3-45, which
            // fromString turns into 1.2.3.45. Failing that, four numbers separated by any
            // characters are tried, and no match returns null.
            Match mt = new Regex(@"\d+.\d+.\d+-\d+").Match(fn);
            if(!mt.Success)
                mt = new Regex(@"\d+.\d+.\d+.\d+").Match(fn);

            if (!mt.Success)
                return null;
            return VersionWrap.fromString(mt.Value);
        }

        internal static string getCodeFromFilename(string filename)
        {
            // The first pattern captures the text between the first dash and a -x.y.z-n version
            // before .exe, so setup-abc-1.2.3-4.exe gives abc. The second pattern takes everything
            // between the first dash and .exe, so setup-abc.exe gives abc.
            Match m = Regex.Match(filename, @"[^-]*?(?:-(.*?))?(?:-\d*\.\d*\.\d*-\d*)(?:.*)??\.exe");
            if(m.Success && m.Groups.Count > 0)
            {
                // When the optional group takes no part, as in setup-1.2.3-4.exe or setup.exe, the
                // result is an empty string, not null. Null comes only when neither pattern
                // matches, for example when the name lacks a lower-case .exe.
                return m.Groups[1].Value;
            }

            m = Regex.Match(filename, @"[^-]*?(?:-(.*?))?\.exe");
            if (m.Success && m.Groups.Count > 0)
            {
                return m.Groups[1].Value;
            }

            return null;
        }

        internal static void openLink(string link)
        {
            try
            {
                // Process.Start hands the link to the shell to open in its registered handler; any
                // failure is only logged, so callers get no signal.
                Process.Start(link);
            }
            catch(Exception ex)
            {
                Logging.Log("Filed to open link '" + link + "': " + ex.Message);
            }
        }

        internal static void showFileInExplorer(string path)
        {
            try
            {
                // With cidl 0 the PIDL itself names the item, so the shell opens its parent folder
                // with the item selected. A path that cannot be resolved gives IntPtr.Zero, and
                // nothing is opened.
                IntPtr pidlList = ILCreateFromPath(path);
                if (pidlList != IntPtr.Zero)
                {
                    SHOpenFolderAndSelectItems(pidlList, 0, new IntPtr[] { }, 0);
                    Marshal.FreeCoTaskMem(pidlList);
                }
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("showFileInExplorer error: {0}", ex));
            }
        }

        internal static string getHwid()
        {
            // The lock makes concurrent first callers compute the id once, and all of them see the
            // same value.
            lock (_hwIdGuard)
            {
                if (_hwid == null)
                {
                    // The sources are tried in order: disk serial, BIOS serial, then MachineGuid.
                    // Each returns null on failure, so a null or empty result moves on to the next
                    // source.
                    _hwid = getHddId();
                    if (string.IsNullOrEmpty(_hwid))
                    {
                        _hwid = getBiosSerialId();
                    }

                    if (string.IsNullOrEmpty(_hwid))
                    {
                        _hwid = getWindowsGuid();
                    }

                    // Hashing gives a 64-character lowercase hex id whichever source succeeded;
                    // when every source fails, the empty string is hashed instead, so the result
                    // is never null.
                    _hwid = getSha256(_hwid ?? "");
                }

                return _hwid;
            }
        }

        private static string getWindowsGuid()
        {
            try
            {
                // The 64-bit registry view is opened explicitly so that a 32-bit process reads the
                // real key rather than the WOW6432Node copy.
                RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if(rootKey != null)
                {
                    using (rootKey)
                    using (RegistryKey key = rootKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                        return key?.GetValue("MachineGuid") as string;
                }
            }
            catch(Exception ex)
            {
                Logging.LogExt(string.Format("Failed to get Windows Guid: {0}", ex));
            }

            return null;
        }
        
        private static string getBiosSerialId()
        {
            try
            {
                // Query errors propagate from getFromWmi and are caught here; a missing or
                // non-string SerialNumber gives null.
                return getFromWmi("Select SerialNumber from Win32_BIOS", "SerialNumber");
            }
            catch (Exception ex)
            {
                Logging.LogExt(string.Format("Failed to get Bios serial: {0}", ex));
            }
            return null;
        }

        internal static string getSha256(string value)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(value);
                byte[] hashBytes = sha256.ComputeHash(data);

                // Produces 64 lowercase hex characters, unlike the uppercase output of getMd5.
                return string.Join("", hashBytes.Select(x => x.ToString("x2")));
            }
        }

        internal static string jsonObjectToString(object value)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(value);
        }

        private static string getHddId()
        {
            try
            {
                StringBuilder sb = new StringBuilder(512);
                // The return value is the length written; fewer than two characters cannot hold a
                // drive prefix such as C:, so the method stops here.
                int ret = GetSystemWindowsDirectory(sb, sb.Capacity);
                if (ret < 2)
                    return null;

                // The first two characters of the Windows directory (C: from C:\Windows) select
                // the logical disk. The first association yields its partition's DeviceID, which
                // the second query maps to the physical drive's SerialNumber.
                string partId = getFromWmi("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID=\"" + sb.ToString().Substring(0, 2) + "\"} WHERE AssocClass = Win32_LogicalDiskToPartition", "DeviceID");

                if (string.IsNullOrEmpty(partId))
                    return null;


                string hddSerial = getFromWmi("ASSOCIATORS OF {Win32_DiskPartition.DeviceID=\"" + partId + "\"} WHERE AssocClass = Win32_DiskDriveToDiskPartition", "SerialNumber");

                if (string.IsNullOrEmpty(hddSerial))
                    return null;

                return hddSerial;
            }
            catch (Exception ex)
            {
                Logging.LogExt(string.Format("Failed to get HddId: {0}", ex));
            }

            return null;
        }

        /// <summary>
        /// Returns the named property of the first result only, or null when there are no results
        /// or the value is not a string. Query errors are not caught here; the callers catch them.
        /// </summary>
        private static string getFromWmi(string wql, string prm)
        {
            using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(wql))
            using (ManagementObjectCollection results = moSearcher.Get())
            {
                foreach (var queryObj in results)
                {
                    // Disposes the first result object before returning, so later results are
                    // never read.
                    using (queryObj)
                        return queryObj[prm] as string;
                }
            }

            return null;
        }
    }
}
