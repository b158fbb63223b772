using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace InstallerLogic
{
    /// <summary>
    /// Keeps one running copy per id: a named mutex tells the main copy from a secondary one, and a
    /// secondary copy hands its arguments to the main one over a named pipe.
    /// </summary>
    internal class SingleInstance
    {
        internal enum InstanceTypes { Main, Secondary }

        #region Fields

        private readonly string _id;
        private Mutex _mutex;
        private NamedPipeServerStream _server;
        private volatile bool _stopped;

        #endregion Fields

        #region Properties

        internal InstanceTypes InstanceType { get; private set; }

        private string PipeName { get { return _id + "-SingleInstance-Pipe"; } }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised on the UI thread with the arguments of a secondary launch.
        /// </summary>
        internal event Action<string[]> SecondaryArgsReceived;

        #endregion Events

        #region Constructors

        internal SingleInstance(string id)
        {
            _id = id;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// False when the mutex or the server could not be set up.
        /// </summary>
        internal bool initInstance()
        {
            try
            {
                bool createdNew;
                _mutex = new Mutex(true, _id + "-SingleInstance-Mutex", out createdNew);
                InstanceType = createdNew ? InstanceTypes.Main : InstanceTypes.Secondary;

                if (InstanceType == InstanceTypes.Main)
                {
                    // Created here, so that a failure is reported by initInstance.
                    _server = createServer();
                    Task.Run(() => listen());
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.Log(string.Format("Failed to set up the single instance: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Each argument is written whole, with its length before it, so spaces survive.
        /// </summary>
        internal void sendArguments(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new BinaryWriter(client))
                    {
                        writer.Write(args.Length);
                        foreach (var arg in args)
                            writer.Write(arg);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(string.Format("Failed to send arguments to the main instance: {0}", ex));
            }
        }

        /// <summary>
        /// Ends the listening and releases the mutex; the mutex is owned by the thread that called
        /// initInstance, which is the UI thread that calls this.
        /// </summary>
        internal void stopServer()
        {
            if (_stopped || InstanceType != InstanceTypes.Main)
                return;

            _stopped = true;
            _server?.Dispose();
            _mutex.ReleaseMutex();
        }

        private NamedPipeServerStream createServer()
        {
            return new NamedPipeServerStream(PipeName, PipeDirection.In, 1);
        }

        private void listen()
        {
            while (!_stopped)
            {
                try
                {
                    using (var server = _server)
                    {
                        server.WaitForConnection();

                        var reader = new BinaryReader(server);
                        var args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                            args[i] = reader.ReadString();

                        Utils.execInDispatcher(() => SecondaryArgsReceived?.Invoke(args));
                    }
                }
                catch (Exception ex)
                {
                    // Disposing the server in stopServer ends the wait with an exception.
                    if (!_stopped)
                        Logging.Log(string.Format("Failed to receive arguments: {0}", ex));
                }

                // A pipe instance serves one client; the next one needs a new instance.
                if (!_stopped)
                    _server = createServer();
            }
        }

        #endregion Methods
    }
}
