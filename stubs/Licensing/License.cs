// Stand-in for the commercial licensing client library (com.softwarekey.Client), which no registry
// serves: own code, written from its callers in this project. No signing key exists here, so no
// licence file or activation response ever verifies, and the licence server is never reached:
// every server call refuses as a server with no licence on record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// A licence of this installation: what the caller says the installation is, and what a loaded
    /// licence holds (empty while none is loaded).
    /// </summary>
    public class License
    {
        /// <summary>
        /// The newest signature date of a licence this process has loaded; the clock check compares
        /// the system clock with it.
        /// </summary>
        internal static DateTime NewestSignatureDate = DateTime.MinValue;

        public License()
        {
            LastError = new LicenseError(0);
            InstallationID = "";
            Customer = new LicenseCustomer();
            ProductOption = new LicenseProductOption();
            AuthorizedIdentifiers = new List<string>();
            CurrentIdentifiers = new List<string>
            {
                "MachineName=" + Environment.MachineName,
                "UserDomain=" + Environment.UserDomainName,
                "OSVersion=" + Environment.OSVersion.VersionString,
                "ProcessorCount=" + Environment.ProcessorCount,
            };
        }

        public LicenseError LastError { get; set; }

        public int ThisProductID { get; set; }

        public string ThisProductVersion { get; set; }

        public string InstallationName { get; set; }

        public string CurrentSessionCode { get; set; }

        public List<string> CurrentIdentifiers { get; private set; }

        internal int ProductID { get; private set; }

        public int LicenseID { get; private set; }

        public string InstallationID { get; private set; }

        public int LicenseCounter { get; private set; }

        public DateTime SignatureDate { get; private set; }

        public DateTime EffectiveStartDate { get; private set; }

        public DateTime EffectiveEndDate { get; private set; }

        public string LicenseCustomData { get; private set; }

        public string LicenseeName { get; private set; }

        public string LicenseeEmail { get; private set; }

        public LicenseCustomer Customer { get; private set; }

        public LicenseProductOption ProductOption { get; private set; }

        public List<string> AuthorizedIdentifiers { get; private set; }

        public bool LoadFile(string path)
        {
            string content;
            try
            {
                content = File.ReadAllText(path);
            }
            catch (Exception exception)
            {
                LastError = new LicenseError(LicenseError.ErrorInputNotRead, exception);
                return false;
            }
            return Verify(content);
        }

        public bool ProcessActivateInstallationLicenseFileResponse(string response, ref string licenseContent)
        {
            if (string.IsNullOrEmpty(response))
            {
                LastError = new LicenseError(LicenseError.ErrorInputNotRead);
                return false;
            }
            return Verify(response);
        }

        public bool ActivateInstallationLicenseFile(int licenseId, string password, string url, ref string response)
        {
            LastError = new LicenseError(LicenseError.ErrorWebService, LicenseError.ExtendedNoSuchLicense);
            return false;
        }

        public bool RefreshLicense(string url, ref string response)
        {
            LastError = new LicenseError(LicenseError.ErrorWebService, LicenseError.ExtendedNoActivationOnRecord);
            return false;
        }

        public bool DeactivateInstallation(string url)
        {
            LastError = new LicenseError(LicenseError.ErrorWebService, LicenseError.ExtendedNoActivationOnRecord);
            return false;
        }

        /// <summary>
        /// The offline activation request, built here from what the caller set and this machine's
        /// identifiers.
        /// </summary>
        public string GetActivationInstallationLicenseFileRequest(int licenseId, string password)
        {
            XElement request = new XElement("ActivateInstallationLicenseFile",
                new XElement("LicenseID", licenseId),
                new XElement("Password", password),
                new XElement("ProductID", ThisProductID),
                new XElement("ProductVersion", ThisProductVersion ?? ""),
                new XElement("InstallationName", InstallationName ?? ""),
                new XElement("SessionCode", CurrentSessionCode ?? ""),
                new XElement("SystemIdentifiers", CurrentIdentifiers.Select(id => new XElement("Identifier", id))));
            return request.ToString();
        }

        /// <summary>
        /// Verifying a licence needs the publisher's signing key, which does not exist here, so
        /// every licence read is refused.
        /// </summary>
        private bool Verify(string content)
        {
            LastError = new LicenseError(LicenseError.ErrorInvalidLicenseFile);
            return false;
        }
    }
}
