using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace InstallerLogic
{
    /// <summary>
    /// Usage events of the installer, each posted as JSON to the report server by a background
    /// sender.
    /// </summary>
    internal static class Statistics
    {
        internal enum Events { Opened, QuitSuccess, QuitManually, EulaWindowShown, EulaShown, EulaAccepted, EulaDeclined, ErrorButtonUsed }

        private const int STOP_TIMEOUT_MS = 5000;

        #region Fields

        private static BlockingCollection<Dictionary<string, object>> _queue;
        private static Task _sender;
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        #endregion Fields

        #region Methods

        internal static void initialize()
        {
            _queue = new BlockingCollection<Dictionary<string, object>>();
            _sender = Task.Run(() => sendEvents());
        }

        /// <summary>
        /// Only queues the event, so it never blocks; an event that can't be queued, before
        /// initialize or after stop, is dropped.
        /// </summary>
        internal static void logEvent(Events ev, string details = null)
        {
            try
            {
                _queue?.TryAdd(new Dictionary<string, object> {
                    { "event", ev.ToString() },
                    { "details", details },
                    { "time", DateTime.UtcNow.ToString("o") } });
            }
            catch (Exception ex)
            {
                Logging.LogExt(string.Format("Statistics event {0} dropped: {1}", ev, ex.Message));
            }
        }

        /// <summary>
        /// Sends what is queued, waiting a few seconds at most; a second call only waits again.
        /// </summary>
        internal static void stop()
        {
            if (_queue == null)
                return;

            _queue.CompleteAdding();
            _sender.Wait(STOP_TIMEOUT_MS);
        }

        private static void sendEvents()
        {
            foreach (var values in _queue.GetConsumingEnumerable())
            {
                try
                {
                    addCommonValues(values);
                    var content = new StringContent(Utils.jsonObjectToString(values), Encoding.UTF8, "application/json");
                    using (var response = _client.PostAsync(ProductResources.ReportServerUrl, content).Result)
                    {
                        response.EnsureSuccessStatusCode();
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(string.Format("Failed to send statistics event {0}: {1}", values["event"], ex));
                }
            }
        }

        /// <summary>
        /// Added by the sender, since the hardware id may take a while to read.
        /// </summary>
        private static void addCommonValues(Dictionary<string, object> values)
        {
            values["hwid"] = Utils.getHwid();
            values["installer_version"] = Utils.getAssemblyVersion().ToString();
            values["os_version"] = App.Context.getParameterString("OsVersion");
            values["locale"] = App.Context.getParameterString("Locale");

            foreach (var name in ProductResources.getReportParametersWithValues())
            {
                var value = App.Context.getParameterString(name);
                if (value != null)
                    values[name] = value;
            }
        }

        #endregion Methods
    }
}
