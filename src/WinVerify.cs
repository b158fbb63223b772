/*
 * Checks a file's digital signature through the WinVerifyTrust function of Wintrust.dll with the
 * generic verify action. checkFile wraps the path in a WINTRUST_FILE_INFO and copies it into
 * unmanaged memory held by a WINTRUST_DATA. It then calls the function with no UI and no
 * revocation checks, and disposing the data frees that memory. A zero return means the file
 * passed. Any other code is logged and reported as false.
 */
using System;
using System.Runtime.InteropServices;

namespace InstallerLogic
{
    //  details about Native methods http://pinvoke.net/default.aspx/wintrust.WinVerifyTrust
    static class WinVerify
    {
        static Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        [DllImport("Wintrust.dll", EntryPoint = "WinVerifyTrust", CharSet = CharSet.Unicode)]
        static extern uint WinVerifyTrust(IntPtr hWnd, ref Guid pgActionID, WINTRUST_DATA pWinTrustData);

        internal static bool checkFile(string fileName)
        {
            using (WINTRUST_DATA data = new WINTRUST_DATA(new WINTRUST_FILE_INFO(fileName)))
            {
                uint code = WinVerifyTrust(
                    new IntPtr(-1),
                    ref WINTRUST_ACTION_GENERIC_VERIFY_V2,
                    data
                    );
                // The nonzero code is written to the log as an unsigned decimal number.
                if (code != 0)
                    Logging.Log("Check of downloaded installer failed: {0}", code);
                return (code == 0); // Signed and not tampered
            }
        }

        internal struct WINTRUST_FILE_INFO
        {
            internal Int32 cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pcwszFilePath;
            internal IntPtr hFile;
            internal IntPtr pgKnownSubject;

            internal WINTRUST_FILE_INFO(string fileName)
            {
                // cbStruct holds the marshaled size, which the native side uses to tell which
                // layout it received.
                cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
                pcwszFilePath = fileName;
                // With no file handle passed, WinVerifyTrust opens the file by its path.
                hFile = pgKnownSubject = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Values count up from 1 in declaration order: File is 1 and Cert is 5.
        /// </summary>
        internal enum UnionChoice
        {
            File = 1,
            Catalog,
            Blob,
            Signer,
            Cert
        }

        /// <summary>
        /// Values count up from 1: All is 1 and NoGood is 4.
        /// </summary>
        internal enum UiChoice
        {
            All = 1,
            NoUI,
            NoBad,
            NoGood
        }

        internal enum RevocationCheckFlags
        {
            None = 0,
            WholeChain
        }
        internal enum StateAction
        {
            Ignore = 0,
            Verify,
            Close,
            AutoCache,
            AutoCacheFlush
        }
        internal enum TrustProviderFlags
        {
            UseIE4Trust = 1,
            NoIE4Chain = 2,
            NoPolicyUsage = 4,
            RevocationCheckNone = 16,
            RevocationCheckEndCert = 32,
            RevocationCheckChain = 64,
            RecovationCheckChainExcludeRoot = 128,
            Safer = 256, /* for SAFER policy data (CERT_TRUST_POLICY_DATA struct)  */
            HashOnly = 512,
            UseDefaultOSVerCheck = 1024,
            LifetimeSigning = 2048
        }
        internal enum UIContext
        {
            Execute = 0,
            Install = 1
        }
        /// <summary>
        /// As a sequential class, it is passed to WinVerifyTrust as a pointer to its marshaled
        /// fields, so field order must stay as declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class WINTRUST_DATA : IDisposable
        {
            public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
            {
                cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
                // This unmanaged block belongs to the object until Dispose.
                pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // false because the block is freshly allocated and holds no earlier structure to
                // destroy; the path string is marshaled into it as a native wide string.
                Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
                dwUnionChoice = UnionChoice.File;
                dwUIChoice = UiChoice.NoUI;
                fdwRevocationChecks = RevocationCheckFlags.None;
                dwStateAction = StateAction.Ignore;
                dwProvFlags = TrustProviderFlags.Safer;
                dwUIContext = UIContext.Execute;
                pPolicyCallbackData = pSIPCallbackData = hWVTStateData = pwszURLReference = IntPtr.Zero;
            }

            /// <summary>
            /// Field initializers run before the constructor body, which then assigns the same
            /// values again.
            /// </summary>
            internal Int32 cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
            internal IntPtr pPolicyCallbackData = IntPtr.Zero;
            internal IntPtr pSIPCallbackData = IntPtr.Zero;
            internal UiChoice dwUIChoice = UiChoice.NoUI;
            internal RevocationCheckFlags fdwRevocationChecks;
            internal UnionChoice dwUnionChoice = UnionChoice.File;
            internal IntPtr pInfoStruct = IntPtr.Zero;
            internal StateAction dwStateAction;
            internal IntPtr hWVTStateData = IntPtr.Zero;
            internal IntPtr pwszURLReference = IntPtr.Zero;
            internal TrustProviderFlags dwProvFlags = TrustProviderFlags.Safer;
            internal UIContext dwUIContext;

            public void Dispose()
            {
                // DestroyStructure frees the path string that StructureToPtr allocated;
                // FreeHGlobal then releases the block itself.
                if (dwUnionChoice == UnionChoice.File)
                    Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pInfoStruct);
            }
        }
    }
}
