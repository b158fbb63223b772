/*
 * Starts the installer as a single instance and hosts its WPF application. The first process to
 * claim the application id builds the App, whose constructor sets up the shared static Context,
 * Logic, Settings and CmdLine, opens MainWindow and starts MainLogic. A later process only
 * forwards its raw arguments to the first one and exits with 0, and the first one just brings its
 * window forward. When MainLogic reports Finalize or Cancelled, finalize tears everything down in
 * a fixed order and shuts the application down.
 */
using System;
using System.Windows;

namespace InstallerLogic
{
    public partial class App : Application
    {
        #region Properties

        /// <summary>
        /// Set once in launch from the process arguments, before any App instance exists.
        /// </summary>
        internal static CommandLine CmdLine { get; private set; }
        public static InstallContext Context { get; private set; }
        internal static MainLogic Logic { get; private set; }
        internal static MainWindow MainWnd { get; private set; }
        internal static CommonSettings Settings { get; private set; }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Shared by launch and the App instance: it decides the role, receives forwarded arguments
        /// and is stopped in finalize.
        /// </summary>
        private static SingleInstance _singleton;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Returns the process exit code: -1 if the single-instance setup fails or reports neither
        /// role, 0 for a secondary instance, otherwise the exit code from app.Run.
        /// </summary>
        internal static int launch(string[] args)
        {
            // Registered first so that failures during the rest of the startup are also logged and
            // shown.
            AppDomain.CurrentDomain.UnhandledException += onUnhandledException;

            Settings = new CommonSettings();
            CmdLine = new CommandLine(args);

            // The App constructor subscribes to this object's events, so it must exist before
            // runMainLoop creates the App.
            _singleton = new SingleInstance(ProductResources.ApplicationId);
            if (false == _singleton.initInstance())
                return -1;

            switch (_singleton.InstanceType)
            {
                case SingleInstance.InstanceTypes.Main:
                    {
                        return runMainLoop();
                    }
                case SingleInstance.InstanceTypes.Secondary:
                    {
                        return performSecondaryActions();
                    }
            }

            return -1;
        }

        private static int performSecondaryActions()
        {
            _singleton.sendArguments(CmdLine.RawArgs);
            return 0;
        }

        private static int runMainLoop()
        {
            var app = new App();

            return app.Run();
        }

        /// <summary>
        /// ExceptionObject is cast with "as", so a thrown object that is not an Exception arrives
        /// as null.
        /// </summary>
        private static void onUnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            performActionOnUnhandledException(e.ExceptionObject as Exception);
        }

        private static void performActionOnUnhandledException(Exception ex)
        {
            Logging.Log(string.Format("An unhandled exception of type '{0}' occured in {1}", ex.GetType(), ex.Source));
            Logging.Log("Additional information: " + ex.Message);
            Logging.Log(ex.ToString());

            MessageBox.Show(ex.ToString());
        }

        /// <summary>
        /// The forwarded arguments are not used; a second launch only brings the existing window
        /// forward, and does nothing while there is no main window yet.
        /// </summary>
        private void onSecondaryArgsReceived(string[] args)
        {
            MainWindow?.Activate();
        }

        #endregion Methods

        #region Constructors

        public App()
        {
            // This sets the protocol for the whole process, and it is set before any other startup
            // work in the constructor.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            InitializeComponent();

            _singleton.SecondaryArgsReceived += onSecondaryArgsReceived;

            // Context and Logic are assigned before the window is built, because MainWindow reads
            // App.Context and App.Logic.
            Context = new InstallContext();
            Logic = new MainLogic();
            Logic.StateChanged += mainLogicStateChanged;

            Settings.updateContextValues();
            ProductResources.updateContextValues();
            CmdLine.updateContextValues();

            Strings.initialize();
            DownloadInfo.initialize();
            Statistics.initialize();

            Statistics.logEvent(Statistics.Events.Opened);

            MainWnd = new MainWindow();
            MainWnd.Show();
            // Started last, after the window is shown, so state changes and panel requests from
            // the logic find the window in place.
            Logic.start();
        }

        /// <summary>
        /// Only Finalize and Cancelled end the application; every other state is ignored here.
        /// </summary>
        private void mainLogicStateChanged(MainLogic.States state)
        {
            switch (state)
            {
                case MainLogic.States.Finalize:
                    {
                        Statistics.logEvent(Statistics.Events.QuitSuccess);
                        finalize();
                        break;
                    }
                case MainLogic.States.Cancelled:
                    {
                        Statistics.logEvent(Statistics.Events.QuitManually);
                        finalize();
                        break;
                    }
            }
        }

        /// <summary>
        /// Force-closing the window skips the quit confirmation in MainWindow.OnClosing, so no
        /// prompt appears during teardown.
        /// </summary>
        internal static void finalize()
        {
            Logic.cancel();
            MainWnd?.forceClose();
            _singleton.stopServer();
            Statistics.stop();

            Current.Shutdown();
        }

        #endregion Constructors

        #region public methods
        /// <summary>
        /// Stops Statistics on any exit path, including a shutdown that does not go through
        /// finalize.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Statistics.stop();
        }

        /// <summary>
        /// Stops at the first entry whose removal throws, and returns -1. Entries removed before
        /// that point stay removed.
        /// </summary>
        internal static int clearCaches()
        {
            try
            {
                DownloadInfo.initialize();
                var downloadInfoArr = DownloadInfo.getAll();
                for (int i = 0; i < downloadInfoArr.Length; i++)
                {
                    downloadInfoArr[i].remove();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Logging.Log($"Failed to clear cached values: {ex}");
                return -1;
            }
        }
        #endregion public methods
    }
}
