// Stand-in for the commercial licensing client library (com.softwarekey.Client), which no registry
// serves: own code, written from its callers in this project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// One check of a licence against this system; LastError tells why it failed.
    /// </summary>
    public abstract class SystemValidation
    {
        public LicenseError LastError { get; private set; } = new LicenseError(0);

        public abstract bool Validate();

        protected bool Fail(int errorNumber)
        {
            LastError = new LicenseError(errorNumber);
            return false;
        }
    }

    /// <summary>
    /// The system clock is not behind the signature date of the licences seen.
    /// </summary>
    public class SystemClockValidation : SystemValidation
    {
        public override bool Validate()
        {
            return DateTime.UtcNow >= License.NewestSignatureDate || Fail(LicenseError.ErrorClockBehind);
        }
    }

    /// <summary>
    /// The licence is for the expected product.
    /// </summary>
    public class LicenseProductValidation : SystemValidation
    {
        private readonly License m_License;
        private readonly int m_ProductId;

        public LicenseProductValidation(License license, int productId)
        {
            m_License = license;
            m_ProductId = productId;
        }

        public override bool Validate()
        {
            return m_License.ProductID == m_ProductId || Fail(LicenseError.ErrorWrongProduct);
        }
    }

    /// <summary>
    /// At least the given number of authorized identifiers match the current ones; a negative
    /// number asks for none.
    /// </summary>
    public class SystemIdentifierValidation : SystemValidation
    {
        private readonly List<string> m_Authorized;
        private readonly List<string> m_Current;
        private readonly int m_MatchesNeeded;

        public SystemIdentifierValidation(List<string> authorized, List<string> current, int matchesNeeded)
        {
            m_Authorized = authorized;
            m_Current = current;
            m_MatchesNeeded = matchesNeeded;
        }

        public override bool Validate()
        {
            if (m_MatchesNeeded < 0)
                return true;
            return m_Authorized.Count(m_Current.Contains) >= m_MatchesNeeded || Fail(LicenseError.ErrorIdentifiersMismatch);
        }
    }

    /// <summary>
    /// Today lies within the licence's effective dates.
    /// </summary>
    public class LicenseEffectiveDateValidation : SystemValidation
    {
        private readonly License m_License;

        public LicenseEffectiveDateValidation(License license)
        {
            m_License = license;
        }

        public override bool Validate()
        {
            DateTime today = DateTime.Today;
            return (m_License.EffectiveStartDate.Date <= today && today <= m_License.EffectiveEndDate.Date) || Fail(LicenseError.ErrorLicenseExpired);
        }
    }
}
