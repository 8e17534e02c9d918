/*
 * Wraps the base License class for one product or suite license stored as a file at a given path.
 * It activates online or through a manual request and response, deactivates, and refreshes,
 * writing each license returned by the server to that path. CheckOnline is the runtime check: it
 * may refresh first, then runs clock, product, identifier and effective-date validations in order.
 * The last failure message goes into a static field that every instance shares, so
 * GetLastErrorMessage reports whichever instance failed most recently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.softwarekey.Client.Licensing;

namespace IXRARIX.Licensing
{
    internal class SoloLicense : License
    {
        private IXRARIX.Link.LicenseType _licenseType;
        private bool _noRefresh = false;

        /// <summary>
        /// Static, so each failure overwrites it for all instances.
        /// </summary>
        private static string _lastError;

        private string _path;

        internal SoloLicense(Link.IXRARIXProduct product, Link.LicenseType licenseType, string path, int versionMajor)
        {
            _licenseType = licenseType;
            _path = path;
            ThisProductID = SoloProducts.ProductId(product);
            // A major version of 3 becomes "3.0".
            ThisProductVersion = string.Format("{0}.0", versionMajor);
        }

        internal SoloLicense(SoloSuiteProduct suite, Link.LicenseType licenseType, string path)
        {
            _licenseType = licenseType;
            _path = path;
            // This constructor leaves ThisProductVersion unset.
            ThisProductID = SoloProducts.SuiteProductId(suite);
        }

        internal IXRARIX.Link.LicenseType GetLicenseType()
        {
            return _licenseType;
        }

        internal bool NoRefresh
        {
            get { return _noRefresh; }
            private set { _noRefresh = value; }
        }

        internal static string GetLastErrorMessage()
        {
            return _lastError;
        }

        internal bool Activate(int licenseId, string password)
        {
            _SetupActivationInfo();
            string response = "";
            // On success the server's license text comes back through response and is saved to
            // _path, so a failed write also makes activation return false.
            if (!ActivateInstallationLicenseFile(licenseId, password, "https://secure.softwarekey.com/solo/webservices/XmlActivationService.asmx", ref response))
                return false;

            return _SaveLicenseFile(response);
        }

        /// <summary>
        /// Builds an offline request. The session code here must be the same one
        /// ProcessManualResponse sets, or the response will not match the request.
        /// </summary>
        internal string GetManualRequest(int licenseId, string password)
        {
            CurrentSessionCode = "74AC5514-2D86-4CD8-8349-FA2B27A1E818";
            _SetupActivationInfo();
            return GetActivationInstallationLicenseFileRequest(licenseId, password);
        }

        internal bool ProcessManualResponse(string response)
        {
            CurrentSessionCode = "74AC5514-2D86-4CD8-8349-FA2B27A1E818";
            string resp = "";
            // resp receives the license text, which is saved only when the response is accepted.
            return ProcessActivateInstallationLicenseFileResponse(response, ref resp) ? _SaveLicenseFile(resp) : false;
        }

        internal bool Deactivate()
        {
            if (DeactivateInstallation("https://secure.softwarekey.com/solo/webservices/XmlActivationService.asmx"))
                return true;
            // Error numbers in UserNotActivatedError's set also count as a successful
            // deactivation.
            return UserNotActivatedError();
        }

        internal bool _RefreshLicense()
        {
            string response = "";
            if (RefreshLicense("https://secure.softwarekey.com/solo/webservices/XmlLicenseFileService.asmx", ref response))
                return _SaveLicenseFile(response);
            // A failed refresh returns false only for error numbers in UserNotActivatedError's
            // set; any other failure returns true.
            return !UserNotActivatedError();
        }

        private bool _CanRefresh
        {
            get
            {
                if (LicenseCustomData != null)
                {
                    string data = LicenseCustomData.ToLower();
                    if (data.Contains("norefresh"))
                    {
                        // Reading this property sets NoRefresh as a side effect, and refresh is
                        // then skipped.
                        NoRefresh = true;
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool Subscribed()
        {
            var opt = ProductOption.CustomData;
            // The check is case-insensitive, so "Subscription" and "subscriber" both match.
            if (String.IsNullOrEmpty(opt)) opt = ProductOption.OptionName;
            return opt.ToLower().Contains("subscri");
        }

        internal bool CheckOnline()
        {
            if (_CanRefresh)
            {
                TimeSpan ts = DateTime.UtcNow.Subtract(SignatureDate);
                // A license signed 10 days ago tries to refresh but ignores a failure; one signed
                // 50 days ago fails the check if the refresh fails.
                bool force = ts.TotalDays > 45.0;
                if (ts.TotalDays > 5.0 || force)
                {
                    if (!_RefreshLicense() && force)
                    {
                        _lastError = "License failed to refresh from server.";
                        return false;
                    }
                }
            }


            // Get the number of identifiers to match
            int matchIdentifiers = -1;

            // Is this a named user?
            if (Link.LicenseType.NetworkUser != _licenseType)
            {
                // Six identifiers need 4 matches; four identifiers give 2, which is below 3, so 3
                // are needed instead. Network users keep -1.
                matchIdentifiers = CurrentIdentifiers.Count - 2;
                if (matchIdentifiers < 3)
                {
                    matchIdentifiers = CurrentIdentifiers.Count - 1;
                }
            }

            var validations = new List<SystemValidation>();
            validations.Add(new SystemClockValidation());
            validations.Add(new LicenseProductValidation(this, ThisProductID));
            validations.Add(new SystemIdentifierValidation(AuthorizedIdentifiers, CurrentIdentifiers, matchIdentifiers));
            validations.Add(new LicenseEffectiveDateValidation(this));

            // Validations run in the order added and stop at the first failure, whose error is
            // copied to this instance and to the static message.
            foreach (var v in validations)
            {
                if (!v.Validate())
                {
                    this.LastError = v.LastError;
                    _lastError = LastError.ErrorString;
                    return false;
                }
            }

            return true;
        }

        internal bool UserNotActivatedError()
        {
            int lastError = LastError.ExtendedErrorNumber;
            // These extended error numbers are the only ones treated as "not activated".
            if (lastError == 5010 ||
                (lastError >= 5015 && lastError <= 5017))
                return true;
            return false;
        }

        private void _SetupActivationInfo()
        {
            string hostName = Environment.MachineName;
            if (Link.LicenseType.NetworkUser == _licenseType)
            {
                // Drops the first two characters, so for a network path such as \\srv\lic the host
                // name becomes "srv". With no later backslash, the whole remainder is used. _path
                // must have at least two characters.
                string path = _path.Substring(2);
                int pos = path.LastIndexOf("\\");
                if (pos > 0)
                    hostName = path.Substring(0, pos);
                else
                    hostName = path;
            }
            if (!String.IsNullOrEmpty(hostName))
            {
                // Names are cut to at most 49 characters.
                InstallationName = hostName.Substring(0, Math.Min(49, hostName.Length));
            }
        }

        private bool _SaveLicenseFile(string newLicense)
        {
            try
            {
                string directory = Path.GetDirectoryName(_path);
                // Creates the folder first so a new path can be written. Any exception in these
                // steps is caught and reported as error 9201.
                Directory.CreateDirectory(directory);
                File.WriteAllText(_path, newLicense);
            }
            catch (Exception ex)
            {
                LastError = new LicenseError(9201, ex);
                _lastError = "License did not save: " + ex.Message;
                return false;
            }
            return true;
        }
    }
}
