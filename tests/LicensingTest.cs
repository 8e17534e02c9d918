/*
 * Gives each test a fresh temporary share folder and removes it afterwards, along with the app's
 * registry key and, when empty, its parent key. Parallel runs are turned off because the tests
 * share this registry key and ManageIT's static share.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRARIX.Licensing.Tests
{
    /// <summary>
    /// Each test gets an empty share folder and SoloManager's test registry key, and leaves
    /// neither behind.
    /// </summary>
    public abstract class LicensingTest : IDisposable
    {
        protected const string WrongIdOrPassword = "Sorry, it appears you used the wrong LicenseID or password for activation.";

        protected readonly string Share;

        protected LicensingTest()
        {
            SoloManager.IsRunningFromIde = true;
            // A GUID in the folder name keeps tests from meeting each other's folders.
            Share = Path.Combine(Path.GetTempPath(), "ixrarix-share-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Share);
        }

        public void Dispose()
        {
            Directory.Delete(Share, true);
            // The trailing separator is trimmed to make a key name, and passing false makes a
            // missing key no error.
            Registry.CurrentUser.DeleteSubKeyTree(SoloManager.AppRegistryPath.TrimEnd('\\'), false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\IXRARIX"))
            {
                // The parent key is deleted only when nothing else is left under it.
                if (key != null && key.SubKeyCount == 0 && key.ValueCount == 0)
                    Registry.CurrentUser.DeleteSubKey(@"Software\IXRARIX");
            }
        }
    }
}
