/*
 * Starts the program: a clear-caches argument runs App.clearCaches; otherwise App.launch gets all
 * arguments, and its result becomes the exit code.
 */
using System;
using System.Linq;

namespace InstallerLogic
{
    public class EntryPoint
    {
        [STAThread]
        static public int Main(string[] args)
        {
            if (args.Contains(CommonDefines.ARG_CLEAR))
                return App.clearCaches();
            return App.launch(args);
        }
    }
}
