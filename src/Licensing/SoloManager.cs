/*
 * Manages the license for one product. It finds a license file, first in a per-user local folder
 * and then on a network share whose path is kept in the current user's registry. It activates,
 * deactivates or refreshes that license through SoloLicense, and turns a valid license into a
 * LicenseeResult. For network licenses it also holds a seat through a NetworkSemaphore. Several
 * entry points end by calling PrimeManagerForUse, which resets state and runs FindLicenseFile, the
 * Find*File helpers and then LicenseStateCheck. SetLicenseFilenameForProduct sets
 * CurrentLicenseFilename and m_MyProductContained together, and CreateLicense and the path helpers
 * read both.
 */
using System;
using System.IO;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Licensing.Network;
using com.softwarekey.Client.Utils;
using Microsoft.Win32;
using IXRARIX.Link;

namespace IXRARIX.Licensing
{
    /// <summary>
    /// One instance serves one product. The constructor chosen fixes whether it runs in click-thru
    /// mode, where the local search is skipped, the share is always treated as present and no seat
    /// semaphore is opened.
    /// </summary>
    internal class SoloManager
    {
        /// <summary>
        /// Set to NoLicense on each reset, to HaveResult by LicenseIsVerified, and to
        /// NetworkLicenseMissing or OutOfNetworkSeats when the network search or seat request
        /// fails.
        /// </summary>
        private SoloStatus m_MySoloLicenseState;
        /// <summary>
        /// Stays null until LicenseIsVerified succeeds; PrimeManagerForUse and a successful
        /// DeactivateLocal clear it again.
        /// </summary>
        private LicenseeResult m_MyLicenseeResult;
        private IXRARIXProduct m_MyIXRARIXProduct;
        /// <summary>
        /// Says which suite the current license file belongs to. None means the product-specific
        /// file, and it also decides which SoloLicense constructor CreateLicense uses.
        /// </summary>
        private SoloSuiteProduct m_MyProductContained;
        private string m_MyProductName;
        private int m_MyVersionMajor;
        /// <summary>
        /// Compared with the license EffectiveEndDate in IsOnlineCheckWasExpired, so an expired
        /// license can still run a product released before its maintenance ended.
        /// </summary>
        private DateTime m_MyProductDate;
        /// <summary>
        /// Holds human-readable failure text; GetLastError returns it only when the loaded license
        /// has no positive LastError.
        /// </summary>
        private string m_MyMessage;
        private SoloLicense m_MyLicense;
        private bool m_MyClickThru;
        /// <summary>
        /// Non-null only while a seat is held; ReleaseIfUsingASeat closes it and sets it back to
        /// null.
        /// </summary>
        private NetworkSemaphore m_MyNetwork;
        /// <summary>
        /// File name only, with no folder; CreateFullNameOfCurrentLicense, FullNameOfCurrentLicense
        /// and NetworkLicenseFullName combine it with the local or network folder.
        /// </summary>
        internal string CurrentLicenseFilename;
        private string m_MyLicenseDir;
        /// <summary>
        /// Folder of the network share. The two-character value "xx" is used as a marker for "no
        /// share": HasNetworkShare rejects it and FindLicenseFile and ExitNow set it.
        /// </summary>
        private string m_MyNetworkPath;
        private string m_MyEngineerName;

        /// <summary>
        /// Compared with LastError.ErrorNumber from SoloLicense or NetworkSemaphore.
        /// </summary>
        private const int ErrorWebService = 9102;
        private const int ErrorLicenseExpired = 9203;
        private const int ErrorOutOfSeats = 9211;
        private const int ErrorInvalidLicenseFile = 9400;

        /// <summary>
        /// Compared with LastError.ExtendedErrorNumber. DescribeWebServiceError reads these only
        /// after the main error is ErrorWebService, while IsWrongProduct checks one of them
        /// directly.
        /// </summary>
        private const int ExtendedMachineInvalid = 5007;
        private const int ExtendedBadLicenseIdOrPassword = 5008;
        private const int ExtendedUnknownCompany = 5009;
        private const int ExtendedWrongProduct = 5010;
        private const int ExtendedInvalidProductOption = 5011;
        private const int ExtendedInvalidProductVersion = 5012;
        private const int ExtendedNoActivationsLeft = 5013;
        private const int ExtendedActivationRecordInvalid = 5016;
        private const int ExtendedMaintenanceExpired = 5019;

        /// <summary>
        /// Sets the folders through SetupDefaultPath, which reads IsRunningFromIde and
        /// IsRunningFromXO, so those static flags must be set before this constructor runs.
        /// </summary>
        internal SoloManager(IXRARIXProduct productType, int versionMajor, DateTime productDate)
        {
            m_MyIXRARIXProduct = productType;
            m_MyProductContained = SoloSuiteProduct.None;
            m_MyProductName = SoloProducts.Name(m_MyIXRARIXProduct);
            m_MyVersionMajor = versionMajor;
            m_MyProductDate = productDate;
            SoloLicenseState = SoloStatus.NoLicense;
            m_MyClickThru = false;
            SetupDefaultPath();
        }

        /// <summary>
        /// Click-thru constructor: the share folder comes straight from the caller and the major
        /// version is fixed at 1. SetupDefaultPath is not called, so m_MyLicenseDir stays null.
        /// </summary>
        internal SoloManager(IXRARIXProduct productType, string sharedFolder)
        {
            m_MyClickThru = true;
            m_MyIXRARIXProduct = productType;
            m_MyProductContained = SoloSuiteProduct.None;
            m_MyProductName = SoloProducts.Name(m_MyIXRARIXProduct);
            m_MyVersionMajor = 1;
            m_MyProductDate = new DateTime(2014, 1, 1);
            SoloLicenseState = SoloStatus.NoLicense;
            m_MyNetworkPath = sharedFolder;
        }

        /// <summary>
        /// Clears the license, result, message and suite before searching again. m_MyNetwork is not
        /// cleared, so a seat that is already held carries over and NetworkShareIsAccessible reuses
        /// it.
        /// </summary>
        internal bool PrimeManagerForUse()
        {
            m_MyLicense = null;
            m_MyLicenseeResult = null;
            m_MyMessage = null;
            SoloLicenseState = SoloStatus.NoLicense;
            m_MyProductContained = SoloSuiteProduct.None;

            return FindLicenseFile();
        }

        internal bool ReactivateLicense(int licenseID, string password)
        {
            if (Activate(licenseID, password, LicenseType.SingleUser))
            {
                // PrimeManagerForUse does not delete files. It clears state and searches again, so
                // the file just activated is loaded and its state checked.
                return PrimeManagerForUse();
            }
            return false;
        }

        internal string NetworkPath
        {
            get { return m_MyNetworkPath ?? ""; }
        }

        internal string InstallationID
        {
            get
            {
                return m_MyLicense == null ? "" : m_MyLicense.InstallationID;
            }
        }

        /// <summary>
        /// Activates a network license in the given share and saves the share to the registry. The
        /// step order matters because HasNetworkShare reads that registry value back during the
        /// search.
        /// </summary>
        internal bool Activate(string pathToShare, int licenseID, string password)
        {
            m_MyNetworkPath = pathToShare;

            if (Activate(licenseID, password, LicenseType.NetworkUser))
            {
                WriteNetworkShareFolder();

                try
                {
                    // Removes the local single-user file with the name of the last activation
                    // attempt. FindLicenseFile searches local files before the share, so a
                    // leftover local file would be found first.
                    File.Delete(CreateFullNameOfCurrentLicense(LicenseType.SingleUser));
                }
                catch
                {
                }

                // In click-thru mode this returns true without searching again; otherwise the
                // result comes from a fresh search and check.
                return m_MyClickThru || PrimeManagerForUse();
            }

            return false;
        }

        /// <summary>
        /// The share is trimmed and both registry values are written before PrimeManagerForUse
        /// runs, because outside the IDE HasNetworkShare reloads the share from the registry.
        /// </summary>
        internal bool SetEngineerContact(string pathToShare, string engineerName)
        {
            m_MyNetworkPath = pathToShare.Trim();
            WriteNetworkShareFolder();

            m_MyEngineerName = engineerName;
            WriteNetworkEngineerName();

            return PrimeManagerForUse();
        }

        /// <summary>
        /// Releases the seat, which logs the release, then ends the process with exit code -1.
        /// </summary>
        internal void ExitNow()
        {
            ReleaseNetworkLicense();

            // "xx" has length 2, so WriteNetworkShareFolder stores it only under the product key.
            // The app-level value that LastNetworkShare reads keeps the last real share.
            m_MyNetworkPath = "xx";
            WriteNetworkShareFolder();

            Environment.Exit(-1);
        }

        /// <summary>
        /// Builds an offline activation request for the product-specific network license and saves
        /// it in the share as "&lt;product name&gt;-Activation-Request.html". Any exception is
        /// turned into m_MyMessage and a false result.
        /// </summary>
        internal bool GenerateManualRequestFile(string pathToShare, int licenseID, string password)
        {
            try
            {
                m_MyNetworkPath = pathToShare;
                SetLicenseFilenameForProduct(SoloSuiteProduct.None);
                CreateLicense(LicenseType.NetworkUser);
                string arequest = m_MyLicense.GetManualRequest(licenseID, password);
                string requestTo = Path.Combine(m_MyNetworkPath, m_MyProductName + "-Activation-Request.html");
                ManualRequestFile file = new ManualRequestFile(arequest, requestTo);
                file.Save();
                return true;
            }
            catch (Exception exception)
            {
                m_MyMessage = "Failed to generate manual request file. Exception: " + exception.Message;
                return false;
            }
        }

        /// <summary>
        /// The response file is read before any state changes, so a missing or unreadable file
        /// fails early. On failure the message prefers the license's own error when one was
        /// recorded.
        /// </summary>
        internal bool ActivateWithResponseFile(string mydir, string responsefile)
        {
            string response = null;
            try
            {
                response = File.ReadAllText(responsefile);
                m_MyNetworkPath = mydir;
                SetLicenseFilenameForProduct(SoloSuiteProduct.None);
                CreateLicense(LicenseType.NetworkUser);

                return m_MyLicense.ProcessManualResponse(response);
            }
            catch (Exception exception)
            {
                if (m_MyLicense != null && m_MyLicense.LastError.ErrorNumber > 0)
                    m_MyMessage = "Failed to activate manually: " + m_MyLicense.LastError.ErrorString;
                else
                    m_MyMessage = "Failed to read manual response file: " + responsefile + ". Exception: " + exception.Message;

                return false;
            }
        }

        /// <summary>
        /// Returns true when no license is loaded, since there is nothing to deactivate. A license
        /// whose EffectiveEndDate is before today is refused with a message.
        /// </summary>
        internal bool DeactivateLocal()
        {
            if (m_MyLicense != null)
            {
                if (m_MyLicense.EffectiveEndDate >= DateTime.Today)
                {
                    if (m_MyLicense.Deactivate())
                    {
                        // After deactivation succeeds, the license file is deleted and the result
                        // is cleared. m_MyLicense stays loaded until the next PrimeManagerForUse.
                        DeleteLicenseConfiguration();
                        SoloLicenseState = SoloStatus.NoLicense;
                        m_MyLicenseeResult = null;
                        return true;
                    }
                    return false;
                }
            
                m_MyMessage = "Licenses with expired maintenance should not be deactivated--you cannot reactivate it! Please renew maintenance to manage licenses.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes the loaded license, if any, then searches and checks again from scratch; the
        /// refreshed object itself is dropped by PrimeManagerForUse.
        /// </summary>
        internal bool RefreshSubject()
        {
            if (m_MyLicense != null)
            {
                m_MyLicense._RefreshLicense();
            }

            return PrimeManagerForUse();
        }

        internal void SetNetworkEngineerName(string engineerName)
        {
            m_MyEngineerName = engineerName;
            WriteNetworkEngineerName();
        }

        internal SoloStatus SoloLicenseState
        {
            get => m_MySoloLicenseState;
            private set => m_MySoloLicenseState = value;
        }

        internal LicenseeResult GetLicenseeInfo()
        {
            return m_MyLicenseeResult;
        }

        /// <summary>
        /// Precedence runs from the license's LastError, to m_MyMessage, to the static SoloLicense
        /// message; null means no error text is available.
        /// </summary>
        internal string GetLastError()
        {
            // Calling this can delete the licence file, since DescribeLicenseError removes it for
            // corrupt-file and wrong-machine errors.
            if (m_MyLicense != null && m_MyLicense.LastError.ErrorNumber > 0)
            {
                return DescribeLicenseError();
            }
            if (!string.IsNullOrEmpty(m_MyMessage))
                return m_MyMessage;
            if (!string.IsNullOrEmpty(SoloLicense.GetLastErrorMessage()))
                return SoloLicense.GetLastErrorMessage();
            return null;
        }
        
        /// <summary>
        /// Only reopens a semaphore that NetworkShareIsAccessible already created; it returns false
        /// when none exists.
        /// </summary>
        internal bool TryNetworkVerification()
        {
            return m_MyNetwork != null && m_MyNetwork.Open();
        }
        
        internal void ReleaseNetworkLicense()
        {
            ReleaseIfUsingASeat();
        }

        private string NetworkLicenseFullName => Path.Combine(m_MyNetworkPath, CurrentLicenseFilename);

        /// <summary>
        /// Both flags are static and shared by all instances. IsRunningFromIde changes the default
        /// folders, the registry root and whether HasNetworkShare reads the registry.
        /// </summary>
        internal static bool IsRunningFromIde { get; set; }

        internal static bool IsRunningFromXO { get; set; }

        /// <summary>
        /// IDE runs use a fixed test folder and, with IsRunningFromXO, a fixed share. Other runs
        /// use an "IXRARIX\License" folder under the user's local application data.
        /// </summary>
        private void SetupDefaultPath()
        {
            if (IsRunningFromIde)
            {
                m_MyLicenseDir = @"C:\License-SOLO\Tests.License\LicenseFiles";

                if (IsRunningFromXO)
                    m_MyNetworkPath = @"\\fileserver.example\NetworkShare";
            }
            else
            {
                m_MyLicenseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXRARIX\License");
            }
        }

        private string CreateFullNameOfCurrentLicense(LicenseType licenseType)
        {
            // SingleUser maps to the local folder; every other license type maps to the network
            // share.
            string dirTo = LicenseType.SingleUser == licenseType ? m_MyLicenseDir : m_MyNetworkPath;

            return Path.Combine(dirTo, CurrentLicenseFilename);
        }

        /// <summary>
        /// A product-specific license is built with the major version, while a suite license uses
        /// the suite constructor without a version. Exceptions are logged and stored in m_MyMessage
        /// rather than thrown.
        /// </summary>
        private void CreateLicense(LicenseType requestedLicenseType)
        {
            try
            {
                string licFilename = CreateFullNameOfCurrentLicense(requestedLicenseType);

                if (m_MyProductContained == SoloSuiteProduct.None)
                {
                    m_MyLicense = new SoloLicense(m_MyIXRARIXProduct, requestedLicenseType, licFilename, m_MyVersionMajor);
                }
                else
                {
                    m_MyLicense = new SoloLicense(m_MyProductContained, requestedLicenseType, licFilename);
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "SoloManager.CreateLicense()");
                m_MyMessage = "Failed to create license: " + exception.Message;
            }
        }

        /// <summary>
        /// Tries up to three license variants and moves to the next one only when the failure is
        /// ExtendedWrongProduct. For example, a license ID sold for the Total suite first fails as
        /// product-specific, then activates as Total. The last attempt leaves its filename in
        /// CurrentLicenseFilename, and Activate(string, int, string) relies on that name.
        /// </summary>
        private bool Activate(int licenseID, string password, LicenseType state)
        {
            SetLicenseFilenameForProduct(SoloSuiteProduct.None);
            CreateLicense(state);
            bool ok = m_MyLicense.Activate(licenseID, password);
            if (!ok)
            {
                if (IsWrongProduct())
                {
                    SetLicenseFilenameForProduct(SoloSuiteProduct.Total);
                    CreateLicense(state);
                    ok = m_MyLicense.Activate(licenseID, password);

                    if (!ok)
                    {
                        if (IsWrongProduct())
                        {
                            // The third try uses the suite that contains this product. It is
                            // skipped when SuiteProductOf returns None, because the first try
                            // already used that variant.
                            SetLicenseFilenameForProduct(SoloProducts.SuiteProductOf(m_MyIXRARIXProduct));

                            if (SoloSuiteProduct.None != m_MyProductContained)
                            {
                                CreateLicense(state);
                                ok = m_MyLicense.Activate(licenseID, password);
                            }
                        }
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Examples: the product name followed by "LicenseFile.xml", or for the Total suite the
        /// enum name gives "TotalSuiteLicenseFile.xml".
        /// </summary>
        private void SetLicenseFilenameForProduct(SoloSuiteProduct product)
        {
            m_MyProductContained = product;

            if (m_MyProductContained == SoloSuiteProduct.None)
            {
                CurrentLicenseFilename = m_MyProductName + @"LicenseFile.xml";
            }
            else
            {
                CurrentLicenseFilename = m_MyProductContained + @"SuiteLicenseFile.xml";
            }
        }

        /// <summary>
        /// Search order is Total suite, then this product's suite, then the plain product file,
        /// first locally (skipped in click-thru) and then on the share. The last step always runs
        /// LicenseStateCheck on whatever m_MyLicense holds.
        /// </summary>
        private bool FindLicenseFile()
        {
            bool foundLicense = false;

            if (!m_MyClickThru)
            {
                // Look for Solo suite license first.
                foundLicense = FindSpecificFile(SoloSuiteProduct.Total);

                if (!foundLicense)
                {
                    // Look for this Solo product specific license.
                    foundLicense = FindSpecificFile(SoloProducts.SuiteProductOf(m_MyIXRARIXProduct));

                    if (!foundLicense)
                    {
                        // Check old-style specific product named license file.
                        if (SoloSuiteProduct.None != m_MyProductContained)
                        {
                            foundLicense = FindSpecificFile(SoloSuiteProduct.None);
                        }
                    }
                }
            }

            if (!foundLicense && HasNetworkShare())
            {
                // Look for Solo suite license first.
                foundLicense = FindClientNetworkFile(SoloSuiteProduct.Total);

                if (!foundLicense)
                {
                    // Look for this Solo product specific license.
                    foundLicense = FindClientNetworkFile(SoloProducts.SuiteProductOf(m_MyIXRARIXProduct));

                    if (!foundLicense)
                    {
                        // Check old-style specific product license name.
                        if (SoloSuiteProduct.None != m_MyProductContained)
                        {
                            foundLicense = FindClientNetworkFile(SoloSuiteProduct.None);
                        }
                    }

                    // A remembered share that no longer holds a license is reported as
                    // NetworkLicenseMissing. The path is set to "xx" only in memory, so
                    // HasNetworkShare reads the registry again on the next pass outside the IDE.
                    if (!foundLicense && !m_MyClickThru)
                    {
                        if (!string.IsNullOrEmpty(m_MyNetworkPath) && m_MyNetworkPath != "xx")
                        {
                            SoloLicenseState = SoloStatus.NetworkLicenseMissing;
                            m_MyMessage = "There is no license in '" + m_MyNetworkPath + "'. Was it moved or deactivated?";
                            m_MyNetworkPath = "xx";
                        }
                    }
                }
            }
            return LicenseStateCheck();
        }

        /// <summary>
        /// A local file that exists but fails to load goes to DeleteLicenseConfiguration, and the
        /// method reports not found so the search moves on to the next variant.
        /// </summary>
        private bool FindSpecificFile(SoloSuiteProduct contained)
        {
            SetLicenseFilenameForProduct(contained);
            if (File.Exists(FullNameOfCurrentLicense()))
            {
                CreateLicense(LicenseType.SingleUser);
                if (m_MyLicense.LoadFile(FullNameOfCurrentLicense()))
                {
                    return true;
                }
                DeleteLicenseConfiguration();
            }
            return false;
        }

        /// <summary>
        /// Unlike the local search, a network file that fails to load is left in place.
        /// </summary>
        private bool FindClientNetworkFile(SoloSuiteProduct contained)
        {
            SetLicenseFilenameForProduct(contained);
            if (!string.IsNullOrEmpty(m_MyNetworkPath))
            {
                if (File.Exists(NetworkLicenseFullName))
                {
                    CreateLicense(LicenseType.NetworkUser);
                    return m_MyLicense.LoadFile(NetworkLicenseFullName);
                }
            }
            return false;
        }

        /// <summary>
        /// An online check that fails only because the license expired can still pass through
        /// IsOnlineCheckWasExpired. Single-user licenses are then verified directly, while network
        /// licenses go through the seat logic. Every failure path releases any held seat.
        /// </summary>
        private bool LicenseStateCheck()
        {
            // With the license loaded from either a SingleUser or a Client-Network file, we can do a simple local check first.
            if (m_MyLicense != null)
            {
                bool bTemp = m_MyLicense.CheckOnline();

                if (!bTemp)
                {
                    bTemp = IsOnlineCheckWasExpired();
                }
                if (bTemp)
                {
                    if (LicenseType.SingleUser == m_MyLicense.GetLicenseType())
                    {
                        return LicenseIsVerified();
                    }
                    // Remaining business condition: isClientNetwork

                    if (m_MyClickThru)
                    {
                        // In click-thru mode, a network license with a seat count of 0 is
                        // deactivated, but it is still verified and reported as valid.
                        if (0 == m_MyLicense.LicenseCounter)
                        {
                            m_MyLicense.Deactivate();
                        }
                        LicenseIsVerified();
                        return true;
                    }
                    else
                    {
                        bool bOk = NetworkShareIsAccessible();
                        if (bOk)
                        {
                            LicenseIsVerified();
                        }
                        // Logged whether or not a seat was granted; with no semaphore the log line
                        // records a denial.
                        LogNetworkLicenseUsage(false);
                        return bOk;
                    }
                }
            }
            ReleaseIfUsingASeat();
            return false;
        }

        /// <summary>
        /// Only ever set to true, in the two expired branches of IsOnlineCheckWasExpired;
        /// PrimeManagerForUse does not reset it.
        /// </summary>
        public bool IsExpired
        {
            get;
            private set;
        }

        /// <summary>
        /// Handles only ErrorLicenseExpired. Subscriptions always fail with a message. A perpetual
        /// single-user or network license passes when this product's date is on or before the end
        /// date. Anything else fails as expired maintenance. Clearing LastError to 0 makes
        /// GetLastError show m_MyMessage instead of the raw license error.
        /// </summary>
        private bool IsOnlineCheckWasExpired()
        {
            if (ErrorLicenseExpired == m_MyLicense.LastError.ErrorNumber)
            {
                if (m_MyLicense.Subscribed())
                {
                    m_MyLicense.LastError = new com.softwarekey.Client.Licensing.LicenseError(0);
                    IsExpired = true;
                    m_MyMessage = @"Your subscription has expired " + m_MyLicense.EffectiveEndDate.ToShortDateString() + @"; Please renew your subscription to use this product.";
                }
                else if (m_MyProductDate <= m_MyLicense.EffectiveEndDate)
                {
                    if (LicenseType.SingleUser == m_MyLicense.GetLicenseType() || LicenseType.NetworkUser == m_MyLicense.GetLicenseType())
                    {
                        m_MyLicense.LastError = new com.softwarekey.Client.Licensing.LicenseError(0);
                        return true;
                    }
                }
                else
                {
                    IsExpired = true;
                    m_MyLicense.LastError = new com.softwarekey.Client.Licensing.LicenseError(0);
                    m_MyMessage = @"Your maintenance expired " + m_MyLicense.EffectiveEndDate.ToShortDateString() + @"; before this product-version was released. Please upgrade to use this product.";
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the LicenseeResult and sets HaveResult; it always returns true, which is why some
        /// callers ignore its result. The name is taken from the engineer name in the registry for
        /// network licenses, or from LicenseeName for single-user ones, and falls back to the
        /// customer's first and last name.
        /// </summary>
        private bool LicenseIsVerified()
        {
            ProductLevel level = SoloProducts.LevelOf(m_MyIXRARIXProduct, m_MyLicense.ProductOption);

            // Expects either a SingleUser License (nodelocked), or a Client-Server License
            LicenseCustomer customer = m_MyLicense.Customer;

            // Common info.
            string myname = customer.FirstName + " " + customer.LastName;

            if (LicenseType.NetworkUser == m_MyLicense.GetLicenseType())
            {
                string eng = ReadNetworkEngineerFromRegistry();
                if (!string.IsNullOrEmpty(eng))
                {
                    myname = eng;
                }
            }
            else
            {
                // node-locked license
                if (!string.IsNullOrEmpty(m_MyLicense.LicenseeName))
                {
                    myname = m_MyLicense.LicenseeName;
                }
            }

            // The licensee email, when present, overrides the customer email; a null company
            // becomes an empty string.
            string email = customer.Email;
            if (!string.IsNullOrEmpty(m_MyLicense.LicenseeEmail))
            {
                email = m_MyLicense.LicenseeEmail;
            }

            string company = customer.CompanyName ?? "";
            m_MyLicenseeResult = new LicenseeResult(m_MyLicense.GetLicenseType(), level, company, myname, email, m_MyLicense.LicenseID, m_MyLicense.EffectiveEndDate, m_MyLicense.NoRefresh, m_MyLicense.Subscribed());
            m_MyLicenseeResult.ProductName = m_MyProductName;
            m_MyLicenseeResult.SeatCount = m_MyLicense.LicenseCounter;
            m_MyLicenseeResult.Suite = m_MyProductContained;
            SoloLicenseState = SoloStatus.HaveResult;
            return true;
        }

        /// <summary>
        /// A non-empty m_MyNetworkPath, including "xx", selects the network file; otherwise the
        /// local file is deleted. Delete failures are swallowed so a later activation can overwrite
        /// the file.
        /// </summary>
        private void DeleteLicenseConfiguration()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_MyNetworkPath))
                {
                    // must be NetworkUser license file in a network share.
                    File.Delete(NetworkLicenseFullName);
                }
                else
                    // Must be a SingleUser license file.
                    File.Delete(FullNameOfCurrentLicense());
            }
            catch
            {
                // go ahead and overwrite it next time.
            }
        }

        /// <summary>
        /// Beyond giving text, this deletes the license file for ErrorInvalidLicenseFile, and also
        /// for the machine-invalid case in DescribeWebServiceError. Any other positive code is
        /// formatted as "text [number]".
        /// </summary>
        private string DescribeLicenseError()
        {
            switch (m_MyLicense.LastError.ErrorNumber)
            {
                case ErrorWebService:
                    return DescribeWebServiceError();

                case ErrorInvalidLicenseFile:
                    DeleteLicenseConfiguration();
                    return "Sorry, the license-file is incorrect or corrupt. Changes in hardware, networks or operating system might cause this failure. Please re-activate your license.";
            }

            if (m_MyLicense.LastError.ErrorNumber > 0)
            {
                return string.Format("{0} [{1}]", m_MyLicense.LastError.ErrorString, m_MyLicense.LastError.ErrorNumber);
            }
            return "Unknown licensing error";
        }
    
        private bool IsWrongProduct()
        {
            // Drives the fallback chain in Activate by reading the extended code of the last
            // activation attempt.
            return m_MyLicense.LastError.ExtendedErrorNumber == ExtendedWrongProduct;
        }
        
        /// <summary>
        /// Maps the extended web-service code to a message. Codes with no message of their own fall
        /// through to the LastError text plus the library's web-service message.
        /// </summary>
        private string DescribeWebServiceError()
        {
            switch (m_MyLicense.LastError.ExtendedErrorNumber)
            {
                case ExtendedMachineInvalid:
                    DeleteLicenseConfiguration();
                    return "Sorry, your license appears to be for a different machine. Please restart to activate your license.";

                case ExtendedBadLicenseIdOrPassword:
                    return "Sorry, it appears you used the wrong LicenseID or password for activation.";

                case ExtendedUnknownCompany:
                    return "Sorry, your company-record was not found at IXRARIX? How bizarre is that? Please contact IXRARIX sales for assistance.";

                case ExtendedWrongProduct:
                    return "Sorry, the license ID appears to be for a different product.";

                case ExtendedInvalidProductOption:
                    return "Sorry, license failure: 'invalid product OPTION-ID'.";

                case ExtendedInvalidProductVersion:
                    return "Sorry, license failure: 'invalid product VERSION'.";

                case ExtendedNoActivationsLeft:
                    return "Sorry, no activations remain. You should deactivate an old installation.";

                case ExtendedActivationRecordInvalid:
                    // The same extended code gets different wording for a machine-locked license
                    // and a share license.
                    if (LicenseType.SingleUser == m_MyLicense.GetLicenseType())
                    {
                        return "Sorry, the license has been deactivated for this machine.";
                    }
                    return "Sorry, the license has been deactivated for this network share folder.";

                case ExtendedMaintenanceExpired:
                    return "Sorry, your maintenance or subscription has expired. Expired licenses cannot be activated. Please contact IXRARIX sales for assistance.";
            }
            return string.Format("{0}:{1}. Please contact IXRARIX sales for assistance.", m_MyLicense.LastError, com.softwarekey.Client.Licensing.LicenseError.GetWebServiceErrorMessage(m_MyLicense.LastError));
        }

        private string FullNameOfCurrentLicense() => Path.Combine(m_MyLicenseDir, CurrentLicenseFilename);

        /// <summary>
        /// IDE runs read and write under a separate TestLicensing key; both roots sit under
        /// HKEY_CURRENT_USER.
        /// </summary>
        internal static string AppRegistryPath
        {
            get
            {
                if (IsRunningFromIde)
                    return @"Software\IXRARIX\TestLicensing\";
                return @"Software\IXRARIX\";
            }
        }

        /// <summary>
        /// Product-specific key that holds this product's share; the app-level key holds the last
        /// share used and the engineer name.
        /// </summary>
        private string SoloRegistryPath
        {
            get { return AppRegistryPath + m_MyProductName; }
        }

        /// <summary>
        /// Click-thru returns true without touching the registry. Other runs outside the IDE
        /// overwrite m_MyNetworkPath from the registry each time. Null or "xx" means there is no
        /// share.
        /// </summary>
        private bool HasNetworkShare()
        {
            if (m_MyClickThru)
                return true;

            if (!IsRunningFromIde)
            {
                m_MyNetworkPath = ReadNetworkShare(SoloRegistryPath);
            }

            return m_MyNetworkPath != null && m_MyNetworkPath != "xx";
        }

        /// <summary>
        /// Reads the app-level share that WriteNetworkShareFolder stores only for paths longer than
        /// two characters; a missing value becomes an empty string.
        /// </summary>
        internal string LastNetworkShare()
        {
            return ReadNetworkShare(AppRegistryPath) ?? "";
        }

        /// <summary>
        /// Returns the trimmed NetworkLicenseShare value. A missing key, an empty value or any
        /// exception (logged), such as a non-string value failing the cast, gives null.
        /// </summary>
        private string ReadNetworkShare(string path)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(path);
                if (key != null)
                {
                    string sPath = (string)key.GetValue("NetworkLicenseShare");
                    if (!string.IsNullOrEmpty(sPath))
                    {
                        return sPath.Trim();
                    }
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "SoloManager.ReadNetworkShare()");
            }
            return null;
        }

        /// <summary>
        /// Also caches the name in m_MyEngineerName, so later usage-log lines use it instead of the
        /// Windows user name.
        /// </summary>
        private string ReadNetworkEngineerFromRegistry()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(AppRegistryPath);
                if (key != null)
                {
                    string res = (string)key.GetValue("NetworkCustomerName");
                    if (!string.IsNullOrEmpty(res))
                    {
                        m_MyEngineerName = res;
                        return res;
                    }
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "SoloManager.ReadNetworkEngineerFromRegistry()");
            }
            return null;
        }

        /// <summary>
        /// Always writes the product key. The app-level key is updated only for values longer than
        /// two characters, so the "xx" marker never replaces the last real share. Errors are
        /// logged, not thrown.
        /// </summary>
        private void WriteNetworkShareFolder()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(SoloRegistryPath);
                if (key != null)
                {
                    key.SetValue("NetworkLicenseShare", m_MyNetworkPath);
                }

                if (m_MyNetworkPath.Length > 2)
                {
                    key = Registry.CurrentUser.CreateSubKey(AppRegistryPath);
                    if (key != null)
                    {
                        key.SetValue("NetworkLicenseShare", m_MyNetworkPath);
                    }
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "SoloManager.WriteNetworkShareFolder()");
            }
        }

        private void WriteNetworkEngineerName()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(AppRegistryPath);
                if (key != null)
                {
                    key.SetValue("NetworkCustomerName", m_MyEngineerName);
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "SoloManager.WriteNetworkEngineerName()");
            }
        }
        
        /// <summary>
        /// Appends one tab-separated line to LicenseUsageLog.txt in the share: local timestamp,
        /// machine, product, version and action. For example, major version 3 is written as "3.0".
        /// Nothing is written when no share path is set, and write errors are only logged.
        /// </summary>
        private void LogNetworkLicenseUsage(bool releasing)
        {
            if (!string.IsNullOrEmpty(m_MyNetworkPath))
            {
                try
                {
                    string filename = Path.Combine(m_MyNetworkPath, "LicenseUsageLog.txt");

                    StreamWriter w = File.AppendText(filename);
                    string timestamp = DateTime.Now.ToString();

                    string machine = Environment.MachineName;
                    string engr = m_MyEngineerName ?? Environment.UserName;
                    string action;

                    if (releasing)
                    {
                        action = "Released seat on exit";
                    }
                    else
                    {
                        if (m_MyNetwork != null)
                        {
                            action = string.Format("Granted seat {0} of {1} to {2}", m_MyNetwork.SeatsActive, m_MyNetwork.SeatsTotal, engr);
                        }
                        else
                        {
                            action = "Access denied, no seats available";
                        }
                    }
                    string s = string.Format("{0}\t{1}\t{2}\t{3}.0\t{4}", timestamp, machine, m_MyProductName, m_MyVersionMajor, action);
                    w.WriteLine(s);

                    w.Close();
                }
                catch (Exception exception)
                {
                    LicenseManager.LogException(exception, "SoloManager.LogNetworkLicenseUsage()");
                }
            }
        }
        
        /// <summary>
        /// Deletes the seat files named set name plus a three-digit index plus ".net". For example,
        /// a seat count of 3 gives …000.net, …001.net and …002.net. A file that cannot be deleted,
        /// such as one held open, is skipped and left in place.
        /// </summary>
        private void FreeZeroByteSemaphoreFiles(string fullSemaphorePath, string semaSetName, int seatCount)
        {
            for (int index = 0; index < seatCount; index++)
            {
                string fullname = string.Format("{0}{1:D3}.net", semaSetName, index);
                string semaName = Path.Combine(fullSemaphorePath, fullname);

                try
                {
                    File.Delete(semaName);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Creates the semaphore at most once per held seat. It lives in the license file's folder,
        /// is named after the product name and product enum, and has as many seats as the license
        /// counter. Stale seat files are cleared before opening. On failure, out-of-seats sets
        /// OutOfNetworkSeats, other errors are copied into m_MyMessage, and the semaphore is
        /// discarded so the next check starts over.
        /// </summary>
        private bool NetworkShareIsAccessible()
        {
            if (m_MyNetwork == null)
            {
                // Must create a new network-semaphore for the network share
                string semaDir = Path.GetDirectoryName(NetworkLicenseFullName);
                string semaName = string.Format("{0}{1}-sema", m_MyProductName, m_MyIXRARIXProduct);

                FreeZeroByteSemaphoreFiles(semaDir, semaName, m_MyLicense.LicenseCounter);

                m_MyNetwork = new NetworkSemaphore(semaDir, semaName, m_MyLicense.LicenseCounter, true, 30, true);
                m_MyNetwork.Invalid += OnRemovedLicenseFromServer;

                if (m_MyNetwork.Open())
                {
                    return true;
                }

                if (m_MyNetwork.LastError.ErrorNumber > 0)
                {
                    if (m_MyNetwork.LastError.ErrorNumber == ErrorOutOfSeats)
                    {
                        SoloLicenseState = SoloStatus.OutOfNetworkSeats;
                        m_MyMessage = "Sorry, no seats are available for this license. Please try again later.";
                    }
                    else
                    {
                        m_MyMessage = string.Format("{0} [{1}]", m_MyNetwork.LastError.ErrorString, m_MyNetwork.LastError.ErrorNumber);
                    }
                }

                m_MyNetwork = null;
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Raised by the semaphore's Invalid event. It first tries to reopen the seat and shows the
        /// countdown dialog only if that fails or no semaphore remains.
        /// </summary>
        private void OnRemovedLicenseFromServer(object sender, EventArgs e)
        {
            if (m_MyNetwork == null || !m_MyNetwork.Open())
            {
                NetworkInvalidCountdownDialog invalidCountdownDialog = new NetworkInvalidCountdownDialog(m_MyProductName, this);
                invalidCountdownDialog.Show();
            }
        }
        
        /// <summary>
        /// Logs the release before closing, and only while a seat is held, so repeated calls do
        /// nothing.
        /// </summary>
        private void ReleaseIfUsingASeat()
        {
            if (m_MyNetwork != null)
            {
                LogNetworkLicenseUsage(true);
                m_MyNetwork.Close();
                m_MyNetwork = null;
            }
        }

        /// <summary>
        /// Finalizer that gives back a still-held seat if the manager is garbage-collected without
        /// ReleaseNetworkLicense or ExitNow.
        /// </summary>
        ~SoloManager()
        {
            ReleaseNetworkLicense();
        }
    }
}
