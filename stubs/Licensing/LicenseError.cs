// Stand-in for the commercial licensing client library (com.softwarekey.Client), which no registry
// serves: own code, written from its callers in this project.
using System;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// An error of the licensing client: its number, the licence server's extended number, and a
    /// readable text.
    /// </summary>
    public class LicenseError
    {
        internal const int ErrorWebService = 9102;
        internal const int ErrorClockBehind = 9204;
        internal const int ErrorWrongProduct = 9205;
        internal const int ErrorIdentifiersMismatch = 9206;
        internal const int ErrorLicenseExpired = 9203;
        internal const int ErrorNoSeatsFree = 9211;
        internal const int ErrorInputNotRead = 9300;
        internal const int ErrorInvalidLicenseFile = 9400;

        internal const int ExtendedNoSuchLicense = 5008;
        internal const int ExtendedNoActivationOnRecord = 5016;

        public LicenseError(int errorNumber)
            : this(errorNumber, 0, null)
        {
        }

        public LicenseError(int errorNumber, Exception exception)
            : this(errorNumber, 0, exception)
        {
        }

        internal LicenseError(int errorNumber, int extendedErrorNumber, Exception exception = null)
        {
            ErrorNumber = errorNumber;
            ExtendedErrorNumber = extendedErrorNumber;
            ErrorString = Describe(errorNumber);
            if (exception != null)
                ErrorString += " " + exception.Message;
        }

        public int ErrorNumber { get; private set; }

        public int ExtendedErrorNumber { get; private set; }

        public string ErrorString { get; private set; }

        /// <summary>
        /// The text of the licence server's extended error.
        /// </summary>
        public static string GetWebServiceErrorMessage(LicenseError error)
        {
            switch (error.ExtendedErrorNumber)
            {
                case ExtendedNoSuchLicense:
                    return "The licence server has no licence with this licence ID and password.";
                case ExtendedNoActivationOnRecord:
                    return "The licence server has no activation of this installation on record.";
                default:
                    return string.Format("The licence server answered with error {0}.", error.ExtendedErrorNumber);
            }
        }

        public override string ToString()
        {
            if (ExtendedErrorNumber > 0)
                return string.Format("Licensing error {0} (server error {1})", ErrorNumber, ExtendedErrorNumber);
            return string.Format("Licensing error {0}", ErrorNumber);
        }

        private static string Describe(int errorNumber)
        {
            switch (errorNumber)
            {
                case 0: return "";
                case ErrorWebService: return "The licence server refused the request.";
                case ErrorLicenseExpired: return "The licence is outside its effective dates.";
                case ErrorClockBehind: return "The system clock is behind the licence's signature date.";
                case ErrorWrongProduct: return "The licence is for another product.";
                case ErrorIdentifiersMismatch: return "The licence is for another machine.";
                case ErrorNoSeatsFree: return "Every network seat is in use.";
                case ErrorInputNotRead: return "The licence file or response could not be read.";
                case ErrorInvalidLicenseFile: return "The licence file or response could not be verified.";
                default: return string.Format("Licensing error {0}.", errorNumber);
            }
        }
    }
}
