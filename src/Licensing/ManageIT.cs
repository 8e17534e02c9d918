/*
 * Provides static licensing entry points that each build a new SoloManager for the given product
 * and the stored share path, run one operation, and copy the manager's error text into LastError
 * when it fails. The share path is static state read by every call, so it must be set through
 * SetNetworkSharePath before the other calls can use it; until then they pass null. Load, Refresh
 * and Deactivate first prime the manager and go no further if priming fails.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using IXRARIX.Link;

namespace IXRARIX.Licensing
{
    public class ManageIT
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static string _lastError;
        public static string LastError
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _lastError; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _lastError = value; }
        }

        static string _networkSharePath;
        /// <summary>
        /// Returns null when the path is accepted, or else a message for the user saying why it was
        /// refused; on refusal the stored path keeps its earlier value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SetNetworkSharePath(string networkSharePath)
        {
            return NetworkSharePathIMP(networkSharePath);
        }

        public static string GetNetworkSharePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _networkSharePath; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseeResult Load(IXRARIXProduct p)
        {
            SoloManager mgr = new SoloManager(p, _networkSharePath);
            if (mgr.PrimeManagerForUse()) { return mgr.GetLicenseeInfo(); }

            LastError = mgr.GetLastError(); return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Activate(string shareFolder, IXRARIXProduct p, int licenseID, string password)
        {
            SoloManager mgr = new SoloManager(p, _networkSharePath);
            bool success = mgr.Activate(shareFolder, licenseID, password);
            // An empty string on success clears any message left by an earlier failed call.
            LastError = success ? "" : mgr.GetLastError();
            
            return success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GenerateManualRequestFile(string shareFolder, IXRARIXProduct p, int licenseID, string password)
        {
            SoloManager mgr = new SoloManager(p, _networkSharePath);
            bool success = mgr.GenerateManualRequestFile(shareFolder, licenseID, password);
            LastError = success? "" : mgr.GetLastError();

            return success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ActivateWithResponse(string shareFolder, IXRARIXProduct p, string responseFilePath)
        {
            SoloManager mgr = new SoloManager(p, _networkSharePath);
            bool success = mgr.ActivateWithResponseFile(shareFolder, responseFilePath);
            LastError = success? "" : mgr.GetLastError();

            return success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseeResult Refresh(IXRARIXProduct p)
        {
            // Cleared up front so that a successful refresh leaves no stale message behind.
            LastError = "";

            SoloManager mgr = new SoloManager(p, _networkSharePath);
            if (mgr.PrimeManagerForUse())
                if (mgr.RefreshSubject()) { return mgr.GetLicenseeInfo(); }

            LastError = mgr.GetLastError(); return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Deactivate(IXRARIXProduct p)
        {
            LastError = "";

            SoloManager mgr = new SoloManager(p, _networkSharePath);
            if (mgr.PrimeManagerForUse())
                if (mgr.DeactivateLocal()) { return true; }

            LastError = mgr.GetLastError(); return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string NetworkSharePathIMP(string pathValue)
        {
            string uncPath = NativeMethods.GetUNCPath(pathValue);
            // A result still holding a colon is refused, so a path like "X:\Folder" is rejected
            // while "\\Server\Folder" passes on to the checks below.
            if (string.IsNullOrEmpty(uncPath) || uncPath.Contains(":")) return @"Please enter a UNC network path (no drive letter), such as: '\\Server\Folder'.";
            if (!Directory.Exists(uncPath)) return @"Please manually create a share folder with read/write privileges for all users of IXRARIX products.";
            if (!ValidateReadWriteAccess(uncPath)) return @"Please manually adjust share folder permissions so you (and all clients) have read and write privileges.";

            // The path is stored only after all three checks pass.
            _networkSharePath = uncPath; return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ValidateReadWriteAccess(string uncPath)
        {
            bool valid = false;
            try
            {
                // A probe file that is created and removed to test access.
                string deleteMe = Path.Combine(uncPath, "OK2Delete.txt");
                // OpenOrCreate lets an existing file of this name be opened and then deleted
                // rather than causing a failure.
                FileStream fs = File.Open(deleteMe, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                if (fs.CanWrite) // WrAcc
                {
                    valid = true; fs.Close(); File.Delete(deleteMe);
                }
            }
            catch { }
            return valid;
        }
    }
}
