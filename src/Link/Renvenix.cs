/*
 * Gates a product's start-up on a licence check and reports to the licence manager when the
 * program exits. Setup must run first. It validates its arguments, maps the public product enum to
 * the internal one and stores a shared static licence manager. It then either takes the beta path
 * or verifies the licence, ending the process on failure. ShowLicenseInformation and OnExit depend
 * on that stored manager and throw if Setup has not run.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;

namespace IXRARIX.Link
{
    public static class Renvenix
    {
        /// <summary>
        /// Members are mapped to the internal product type by name in MapToIXRARIXProduct, so their
        /// order here need not match that type.
        /// </summary>
        public enum Product
        {
            QRW,
            QF,
            QM,
            QCW
        }

        static IXRARIXProduct smProduct;
        static LicenseManager smLicenseManager;
        static int QuickSuiteMajorVersion;
        static readonly DateTime QuickSuiteReleaseDate;

        /// <summary>
        /// The major version set here forms the registry key path and default build string in
        /// OnExit; with 6 these are QuickSuite\6.0 and "6.00.0000".
        /// </summary>
        static Renvenix()
        {
            QuickSuiteMajorVersion = 6;
            QuickSuiteReleaseDate = new DateTime(2019, 5, 3);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseeResult Setup(Product p, int MajorVersion, DateTime releaseDate, DateTime? betaExpiration = null)
        {
            // Integrity check
            if (MajorVersion < 5 || MajorVersion > 25)
            {
                // Both bounds are inclusive: a major version of 5 or 25 passes, while 4 or 26
                // throws before any static state changes.
                throw new Exception("Renvenix major version is out of range.");
            }

            // Integrity check
            if (releaseDate.Year < 2021 || releaseDate.Year > 2031)
            {
                throw new Exception("Renvenix product release date is out of range.");
            }

            // The static fields are assigned only after both checks pass, so a rejected call
            // leaves any earlier Setup state in place.
            smProduct = MapToIXRARIXProduct(p);
            smLicenseManager = new LicenseManager(smProduct, MajorVersion, releaseDate);

            // A beta run skips the splash screen and licence validation entirely. It either
            // returns at once or ends the process, so it never falls through to the licence
            // validation below.
            if (betaExpiration != null)
            {
                if (smLicenseManager.IsBetaTester("Courtesy of IXRARIX and Renvenix", "Beta Tester", "support@vendor.example", betaExpiration.Value))
                {
                    string msg = "Welcome to " + smLicenseManager.ProductName + ", beta test.\r\n\r\n" +
                                 "This test expires " + betaExpiration.Value.ToShortDateString() + ", please report issues to 'support@vendor.example'.";

                    MessageBox.Show(msg, smLicenseManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

                    return smLicenseManager.License;
                }
                else
                {
                    string msg = "Sorry this beta test for " + smLicenseManager.ProductName + " has expired. A new version may be available, or the product has been released on vendor.example";

                    MessageBox.Show(msg, smLicenseManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);

                    // The exit code -3 tells an expired beta apart from the -2 used for a failed
                    // licence.
                    System.Environment.Exit(-3);
                }
            }

            if (!smLicenseManager.VerifyLicense())
            {
                // Exit the process immediately, since closing what is assumed the main window
                // Is not a certainty.
                System.Environment.Exit(-2);
            }

            return smLicenseManager.License;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowLicenseInformation()
        {
            // Integrity check
            if (smLicenseManager == null)
            {
                throw new Exception("Call Setup() before calling ShowDialog()");
            }

            smLicenseManager.ShowLicenseInformation();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnExit()
        {
            if (smLicenseManager == null)
            {
                throw new Exception("Call Setup() before calling OnExit()");
            }

            // read from QuickSuites registry or default on failure.
            string tBuild = $"{QuickSuiteMajorVersion}.00.0000";
            // The native registry view is tried first. The WOW6432Node path is consulted only when
            // this key is missing, not when its Build value is.
            RegistryKey k = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\IXRARIX\QuickSuite\{QuickSuiteMajorVersion}.0");
            if (k != null)
            {
                // A key without a Build value yields an empty string rather than the default built
                // above.
                tBuild = (string)k.GetValue("Build") ?? "";
                k.Close();
            }
            else
            {
                RegistryKey k2 = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\WOW6432Node\IXRARIX\QuickSuite\{QuickSuiteMajorVersion}.0");
                if (k2 != null)
                {
                    tBuild = (string)k2.GetValue("Build") ?? "";
                    k2.Close();
                }
            }
            // The build string comes from one of the registry keys, or else from the version-based
            // default.
            smLicenseManager.OnExit(Licensing.UnmanagedLink.QuickSuiteUpdateCode, tBuild);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static IXRARIXProduct MapToIXRARIXProduct(Product p)
        {
            switch(p)
            {
                case Product.QRW:
                    return IXRARIXProduct.QRW;
                case Product.QF:
                    return IXRARIXProduct.QF;
                case Product.QCW:
                    return IXRARIXProduct.QCW;
                case Product.QM:
                    return IXRARIXProduct.QM;
                default:
                    // Any value outside the four named members, such as an arbitrary integer cast
                    // to Product, ends up here.
                    throw new NotImplementedException("Unrecognized Renvenix Product?");
            }
        }
    }
}
