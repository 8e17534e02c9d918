using System;
using IXRARIX.Link;

namespace IXRARIX.Licensing
{
    /// <summary>
    /// All products with an unmanaged .NET interface have this class to provide licensing.
    /// </summary>
    public static class UnmanagedLink
    {
        /// <summary>
        /// Release date passed to LicenseManager for VA major version 12, the only VA version
        /// Setup() creates.
        /// </summary>
        private static readonly DateTime VA12Release = new DateTime(2015, 2, 15);
        /// <summary>
        /// Release date passed to LicenseManager for every Quick product, whatever majorVersion the
        /// caller gives.
        /// </summary>
        private static readonly DateTime QuickSuite5Release = new DateTime(2016, 5, 3);

        /// <summary>
        /// Set by either Setup overload; ShowDialog and OnExit read these, so one of them must run
        /// first or those calls throw.
        /// </summary>
        private static IXRARIXProduct smProduct;
        private static LicenseManager smLicenseManager;

        /// <summary>
        /// Update code sent on exit when the product is VA; every other product uses
        /// QuickSuiteUpdateCode.
        /// </summary>
        private const string VAUpdateCode = "AABE";
        internal const string QuickSuiteUpdateCode = "029D"; //Codename QuickSuite

        /// <summary>
        /// Initializes an unmanaged .NET application for licensing. Affects start-up time before app-owner has control.
        /// </summary>
        /// <param name="productName">Valid values: quickrwall, quickfooting, quickconcretewall, quickmasonry</param>
        /// <param name="majorVersion">Major version of product: '5' for quick masonry 5.x, etc.</param>
        /// <returns>LicenseeResult to be displayed in app Help lower right.</returns>
        public static LicenseeResult Setup(string productName, int majorVersion)
        {
            // Unknown product names throw NotImplementedException here, before any license work
            // starts.
            smProduct = FindQuickProduct(productName);
            // Cache the manager so ShowDialog and OnExit use the same license state that Setup
            // found.
            smLicenseManager = new LicenseManager(smProduct, majorVersion, QuickSuite5Release);

            //Find any existing license, show the dialog if needed.
            if (!smLicenseManager.VerifyLicense())
                Environment.Exit(-2);

            //App needs this to add to HELP page.
            return smLicenseManager.License;
        }

        /// <summary>
        /// Initializes an unmanaged VA application for licensing. Affects start-up time before app-owner has control.
        /// </summary>
        /// <returns>LicenseeResult to be displayed in VA Help lower right.</returns>
        public static LicenseeResult Setup()
        {
            smProduct = IXRARIXProduct.VA;
            // VA always licenses as major version 12, paired with the VA 12 release date.
            smLicenseManager = new LicenseManager(smProduct, 12, VA12Release);
            //Find any existing license, show the dialog if needed.
            if (!smLicenseManager.VerifyLicense())
                Environment.Exit(-2);

            // Only reached when VerifyLicense succeeded; otherwise the process has already exited with
            // code -2.
            return smLicenseManager.License;
        }

        public static void ShowDialog()
        {
            smLicenseManager.ShowLicenseInformation();
        }

        public static void OnExit(string currentVersion)
        {
            // Default for all Quick products; only VA overrides it.
            string updateCode = QuickSuiteUpdateCode;

            if (IXRARIXProduct.VA == smProduct)
                updateCode = VAUpdateCode;

            //Old Quick Suite version string if caller didn't pass on.
            else if (string.IsNullOrEmpty(currentVersion))
            {
                // If the native key is absent, the 32-bit redirected key is tried next; whichever
                // is found first wins.
                var subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IXRARIX\QuickSuite\5.0");	//Not Wow6432Node... not sure why
                if (null != subKey)
                {
                    // A missing Build value becomes an empty string rather than null.
                    currentVersion = (string)subKey.GetValue("Build") ?? "";
                    subKey.Close();
                }
                else
                {
                    // If neither key exists, currentVersion stays null or empty and is passed on
                    // as it is.
                    subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\IXRARIX\QuickSuite\5.0");
                    if (null != subKey)
                    {
                        currentVersion = (string)subKey.GetValue("Build") ?? "";
                        subKey.Close();
                    }
                }
            }

            //Show the user any messages about updates
            smLicenseManager.OnExit(updateCode, currentVersion);
        }


        private static IXRARIXProduct FindQuickProduct(string productName)
        {
            // Matching ignores case, so "QuickMasonry" and "quickmasonry" give the same product.
            switch (productName.ToLower())
            {
                case "quickrwall":
                    return IXRARIXProduct.QRW;
                case "quickfooting":
                    return IXRARIXProduct.QF;
                case "quickconcretewall":
                    return IXRARIXProduct.QCW;
                case "quickmasonry":
                    return IXRARIXProduct.QM;
                default:
                    throw new NotImplementedException("Unrecognized IXRARIX Quick-Product name.");
            }
        }

    }
}
