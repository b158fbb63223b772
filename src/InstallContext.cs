using System;
using System.Collections.Generic;
using System.Linq;

namespace InstallerLogic
{
    /// <summary>
    /// Named values of this install: defaults, registry settings, command line and the server's
    /// wi_config. Names compare without case.
    /// </summary>
    public class InstallContext : Dictionary<string, object>
    {
        #region Constructors

        /// <summary>
        /// Sets the defaults that the URL templates need; settings and the command line, applied
        /// after this, override them.
        /// </summary>
        public InstallContext() : base(StringComparer.OrdinalIgnoreCase)
        {
            this["WebDomain"] = "northwind.example";
            this["Locale"] = Utils.getCurrentLocale(true);
            this["OsVersion"] = Utils.getOsVersion();
            this["OsName"] = "windows";
            this["OsType"] = Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }

        #endregion Constructors

        #region Methods

        internal bool getBool(string name)
        {
            return Utils.toBoolean(getValue(name));
        }

        /// <summary>
        /// Null when the value is absent.
        /// </summary>
        internal string getParameterString(string name, string format = null)
        {
            var value = getValue(name);
            return value == null ? null : Utils.objectToString(value, format);
        }

        /// <summary>
        /// A name that the context lacks is looked up, without case, in the wi_config that
        /// WiConfigValues stores under "WiConfig".
        /// </summary>
        private object getValue(string name)
        {
            object value;
            if (TryGetValue(name, out value))
                return value;

            var wiConfig = this.get<Dictionary<string, object>>("WiConfig");
            return wiConfig?.FirstOrDefault(x => string.Equals(x.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        #endregion Methods
    }
}
