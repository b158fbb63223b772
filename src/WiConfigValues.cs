/*
 * Parses a JSON cloud response into name/value pairs taken from its "wi_config" object, or records
 * an error message when that object is absent. Each loadValues call replaces the previous items
 * and error, and also stores the raw config object in App.Context. Lookups ignore case and return
 * null when nothing matches.
 */
namespace InstallerLogic {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    internal class WiConfigValues {
        private WiConfigValue[] _items;

        internal WiConfigValues() {
            _items = new WiConfigValue[0];
        }

        internal void loadValues(string cloudResponse) {
            try {
                Error = null;
                // Reset before parsing, so an error response or failed parse leaves HasValues
                // false instead of keeping items from an earlier call.
                _items = new WiConfigValue[0];
                Dictionary<string, object> jobj = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(cloudResponse);
                if (jobj == null) {
                    return;
                }
                object wiConfig;
                if (jobj.TryGetValue("wi_config", out wiConfig)) {
                    Dictionary<string, object> valDict = wiConfig as Dictionary<string, object>;
                    // A "wi_config" value that is not a JSON object leaves no items and no error.
                    if (valDict != null) {
                        App.Context["WiConfig"] = wiConfig;
                        _items = new WiConfigValue[valDict.Count];
                        int i = 0;
                        foreach (KeyValuePair<string, object> pair in valDict) {
                            _items[i++] = new WiConfigValue(pair.Key, pair.Value);
                        }
                    }
                } else {
                    object errorMsg = null;
                    // "msg" is read only when there is no "error" key.
                    if (jobj.TryGetValue("error", out errorMsg) || jobj.TryGetValue("msg", out errorMsg)) {
                        Error = string.Format("Error: {0}", errorMsg);
                    }
                }
            } catch (Exception e) {
                Logging.Log(string.Format("Failed to parse cloud responce '{0}':\n{1}", cloudResponse, e));
                // Any exception, such as malformed JSON, ends with an empty list and this fixed
                // error text.
                Error = @"Error JSON";
            }
        }

        internal object this[string name] {
            get { return getValue(name); }
        }

        internal string Error { get; private set; }

        internal bool HasError {
            get {
                return !string.IsNullOrEmpty(Error);
            }
        }

        internal bool HasValues {
            get { return _items.Length > 0; }
        }

        internal string getName(string name) {
            // Returns the name as stored, so asking for "path" can return "Path".
            return findItem(name)?.Name;
        }

        internal object getValue(string name) {
            return findItem(name)?.Value;
        }

        private WiConfigValue findItem(string name) {
            string loCase = name.ToLower();
            // Both sides are lower-cased, so "WiConfig" and "wiconfig" find the same item; with
            // duplicates the first wins.
            return _items.FirstOrDefault(x => x.NormalizedName == loCase);
        }

        internal class WiConfigValue {
            internal string Name { get; private set; }
            internal object Value { get; private set; }
            internal string NormalizedName { get; private set; }
            internal WiConfigValue(string name, object value) {
                Name = name;
                Value = value;
                NormalizedName = name.ToLower();
            }
        }
    }
}
