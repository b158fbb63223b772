/*
 * Appends timestamped lines to one log file in the local application data folder, shared by
 * several processes and serialized with a named mutex. The static constructor records the module
 * name and decides once whether extended logging is on, from a verbose command-line argument or
 * App.Settings. Log formats only when arguments are given. LogExt writes only when extended
 * logging is on. Calls to LogDbg are removed from non-DEBUG builds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;

namespace InstallerLogic {
  public static class Logging {

    static Logging() {
      _titleModule = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
      _logPath = null;
      isExtendedLoggingOn = getIsExtendedLoggingOn();
      LogWriteRaw(string.Format("Logging initialized for InstallerLogic (IsExtended={0})", isExtendedLoggingOn));
    }

    public static string LogFileName {
      get {
        // The path is built on first use and cached in _logPath for later calls.
        if (_logPath == null)
          _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CommonDefines.LOG_FILENAME);
        return _logPath;
      }
    }

    static void LogWriteRaw(string message) {
      // Same log file is used by different processes, synchronize:
      using (Mutex mutex = new Mutex(false, CommonDefines.LOG_MUTEX_NAME)) {
        // the right way is to catch exceptions around 'mutex.WaitOne' and retry.
        for (int retry = 0; ; ++retry) {
          try {
            mutex.WaitOne();
            break;
          }
          catch (AbandonedMutexException){
            // The wait took the abandoned mutex: release it, so that it is held once, then wait again.
            mutex.ReleaseMutex();
            // Catches at retry 0 through 9 loop back to wait again; the eleventh abandoned wait,
            // at retry 10, rethrows.
            if (retry > 9)
              throw;
          }
        }
        // Each line holds month-day and time with milliseconds, then module name and process id in
        // brackets, then the message.
        string line = string.Format("{0:MM-dd HH:mm:ss.fff} [{1}:{2}] {3}", DateTime.Now, _titleModule, Process.GetCurrentProcess().Id, message);
        // A failed write is ignored, but the finally still releases the mutex so other processes
        // can log.
        try { 
          using (StreamWriter writer = File.AppendText(LogFileName))
            writer.WriteLine(line);
        }
        catch(Exception){ } 
        finally {
          mutex.ReleaseMutex();
        }
      }
    }
    public static void Log(string format, params object[] args) {
      // With no arguments the message is written unformatted, so braces in it are not read as
      // placeholders.
      if (args.Length > 0)
        LogWriteRaw(string.Format(format, args));
      else
        LogWriteRaw(format);
    }
    public static void DumpStackTrace() {

      // StackTrace(1) skips this method's own frame, so the trace starts at the caller.
      Log("+++ Stack trace: +++\r\n{0}", new StackTrace(1));
    }
    public static void DumpStackTraceExt() {
      LogExt("+++ Stack trace: +++\r\n{0}", new StackTrace(1));
    }

    // Called only once:
    private static bool getIsExtendedLoggingOn() {
      if (Environment.GetCommandLineArgs().Contains(CommonDefines.ARG_VERBOSE))
        return true;
      // A missing App.Settings or ExtendedLogging counts as off; only an explicit true enables
      // extended logging.
      return App.Settings?.ExtendedLogging?.Value == true;
    }
    public static void LogExt(string format, params object[] args) {
      if (isExtendedLoggingOn)
        Log(format, args);
    }

    [Conditional("DEBUG")]
    public static void LogDbg(string format, params object[] args) {
    }


    //  private:

    static string _titleModule;
    static string _logPath;
    static bool isExtendedLoggingOn;
  }
}
