using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace InstallerLogic
{
    /// <summary>
    /// Drives the install: wi_config, agreements, installer link, download with resume, signature
    /// check and the run of the installer. Its events are raised on the UI thread.
    /// </summary>
    internal class MainLogic
    {
        internal enum States { None, WaitingForUrl, Checking, Downloading, Installing, InstallFinished, DownloadError, InstallError, Finalize, Cancelled }
        internal enum RecoverableErrors { DownloadErrors, UnreliableConnection }
        internal delegate void AgreementShownCB(bool accepted, bool alreadyAccepted);

        private const int TRIES_COUNT = 3;
        private const int RETRY_DELAY_MS = 3000;

        #region Fields

        /// <summary>
        /// Shared by every request and the download, so cancel stops them all.
        /// </summary>
        private readonly CancellationTokenSource _cancellator = new CancellationTokenSource();

        #endregion Fields

        #region Properties

        internal States State { get; private set; }
        internal string ProductInstallerFile { get; private set; }

        #endregion Properties

        #region Events

        internal event Action<States> StateChanged;
        internal event Action<int, int> ActionProgress;
        internal event Action<RecoverableErrors> RecoverableErrorOccurred;

        #endregion Events

        #region Methods

        internal void start()
        {
            runTask(() =>
            {
                loadWiConfig();
                Utils.execInDispatcher(() => App.MainWnd.showEula(eulaShown));
            }, States.DownloadError);
        }

        /// <summary>
        /// Raises no state: App.finalize calls it.
        /// </summary>
        internal void cancel()
        {
            _cancellator.Cancel();
        }

        /// <summary>
        /// Downloads the installer into its cache file, resuming what an earlier try left there,
        /// then checks and runs it.
        /// </summary>
        internal void performDownloadInstaller(Uri link)
        {
            runTask(() =>
            {
                setState(States.Downloading);
                var info = DownloadInfo.getInfo(link.AbsoluteUri);
                ProductInstallerFile = info.Path;

                if (!tryRepeatedly(() => downloadInstaller(link, info.Path), RecoverableErrors.DownloadErrors))
                {
                    setState(States.DownloadError);
                    return;
                }

                setState(States.Checking);
                if (!WinVerify.checkFile(info.Path))
                {
                    info.remove();
                    setState(States.DownloadError);
                    return;
                }

                setState(States.Installing);
                if (runInstaller(info.Path) != 0)
                {
                    setState(States.InstallError);
                    return;
                }

                setState(States.InstallFinished);
                if (!App.CmdLine.KeepInstalledFiles && !App.Settings.KeepInstalledFiles.Value)
                    info.remove();
                setState(States.Finalize);
            }, States.DownloadError);
        }

        /// <summary>
        /// A failure is logged and the install goes on without the wi_config.
        /// </summary>
        private void loadWiConfig()
        {
            if (string.IsNullOrEmpty(App.Context.getParameterString("WiCode")))
                return;

            var downloader = new Downloader(_cancellator.Token);
            if (!downloader.request(Utils.expandString(ProductResources.WiConfigUrl)))
            {
                _cancellator.Token.ThrowIfCancellationRequested();
                Logging.Log("Failed to load wi_config");
                return;
            }

            var wiConfig = new WiConfigValues();
            wiConfig.loadValues(readText(downloader.OutputStream));
            if (wiConfig.HasError)
                Logging.Log("wi_config: " + wiConfig.Error);
        }

        private void eulaShown(bool accepted, bool alreadyAccepted)
        {
            if (!accepted)
            {
                Statistics.logEvent(Statistics.Events.EulaDeclined);
                setState(States.Cancelled);
                return;
            }

            if (!alreadyAccepted)
                Statistics.logEvent(Statistics.Events.EulaAccepted);

            if (App.Context.getBool("IsSendCepSet"))
                App.MainWnd.showCepAgreement(cepShown);
            else
                cepShown(false, false);
        }

        private void cepShown(bool accepted, bool alreadyAccepted)
        {
            App.Context["SendCEP"] = accepted;
            App.MainWnd.showMainPanel();
            setState(States.WaitingForUrl);
            runTask(requestInstallerLink, States.DownloadError);
        }

        /// <summary>
        /// The reply is {"download_url", "reject_reason", "reject_details_url"}; without a reject
        /// reason the download starts.
        /// </summary>
        private void requestInstallerLink()
        {
            Downloader downloader = null;
            if (!tryRepeatedly(() =>
                {
                    downloader = new Downloader(_cancellator.Token);
                    return downloader.request(Utils.expandString(ProductResources.DownloadRequestUrl));
                }, RecoverableErrors.UnreliableConnection))
            {
                setState(States.DownloadError);
                return;
            }

            var reply = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(readText(downloader.OutputStream));
            var downloadUrl = reply.get<string>("download_url");
            var detailsUrl = reply.get<string>("reject_details_url");
            switch (reply.get<string>("reject_reason"))
            {
                case "unsupported_os":
                    App.MainWnd.showUnsupportedOsMessage(detailsUrl);
                    break;
                case "legacy_os":
                    App.MainWnd.showLegacyOsMessage(detailsUrl, new Uri(downloadUrl));
                    break;
                default:
                    performDownloadInstaller(new Uri(downloadUrl));
                    break;
            }
        }

        /// <summary>
        /// The file is written from its end, so the Downloader asks only for the part it lacks; it
        /// isn't opened for append, since the Downloader starts it over when the server ignores
        /// the Range.
        /// </summary>
        private bool downloadInstaller(Uri link, string path)
        {
            using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.Seek(0, SeekOrigin.End);
                var downloader = new Downloader(_cancellator.Token) { OutputStream = file };
                return downloader.request(link.AbsoluteUri, (done, total) => Utils.execInDispatcher(() => ActionProgress?.Invoke(done, total)));
            }
        }

        /// <summary>
        /// Returns the installer's exit code, or -1 when it can't start.
        /// </summary>
        private int runInstaller(string path)
        {
            var args = new List<string>();
            if (App.CmdLine.Silent || !App.Context.getBool("ShowInstallerGUI"))
                args.Add(CommonDefines.ARG_SILENT);
            if (!App.Context.getBool("SendCEP"))
                args.Add(CommonDefines.ARG_CEP_OFF);

            try
            {
                using (var process = Process.Start(path, Utils.makeArgumentsString(args)))
                {
                    process.WaitForExit();
                    Logging.Log("Installer exit code: {0}", process.ExitCode);
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Logging.Log(string.Format("Failed to run the installer: {0}", ex));
                return -1;
            }
        }

        /// <summary>
        /// Tries up to TRIES_COUNT times, a few seconds apart, raising the error after each failed
        /// try but the last; a cancel throws, so the task ends quietly.
        /// </summary>
        private bool tryRepeatedly(Func<bool> attempt, RecoverableErrors error)
        {
            for (int tryNumber = 1; ; tryNumber++)
            {
                if (attempt())
                    return true;

                _cancellator.Token.ThrowIfCancellationRequested();
                if (tryNumber == TRIES_COUNT)
                    return false;

                Utils.execInDispatcher(() => RecoverableErrorOccurred?.Invoke(error));
                if (_cancellator.Token.WaitHandle.WaitOne(RETRY_DELAY_MS))
                    throw new OperationCanceledException(_cancellator.Token);
            }
        }

        /// <summary>
        /// Runs the action in a task; a cancelled task ends quietly, any other failure is logged
        /// and leads to errorState.
        /// </summary>
        private void runTask(Action action, States errorState)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (_cancellator.IsCancellationRequested)
                        return;

                    Logging.Log(string.Format("Install step failed: {0}", ex));
                    setState(errorState);
                }
            });
        }

        private void setState(States state)
        {
            State = state;
            Utils.execInDispatcher(() => StateChanged?.Invoke(state));
        }

        private static string readText(Stream stream)
        {
            stream.Position = 0;
            return new StreamReader(stream).ReadToEnd();
        }

        #endregion Methods
    }
}
