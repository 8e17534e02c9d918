/*
 * Tracks one product's free trial for the current user. The email and any give-up reason live
 * under the product's registry key, while the Unlocked and Expired states come only from the
 * free-trial server's answer. The constructor turns the stored record into the starting state. The
 * register, unlock and status calls each send a request built from the product ID and the email,
 * and AskTrialServer replaces the state only when the answer parses. The unlock date sent by the
 * server drives DaysUsed, the expiry check and the licensee's expiry date.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using IXRARIX.Link;

namespace IXRARIX.Licensing
{
    /// <summary>
    /// The free trial of a product: registered with an email, unlocked only by the free-trial
    /// server, and lasting 10 days from the day it was unlocked.
    /// </summary>
    internal class FreeTrialManager
    {
        private const int TrialDays = 10;
        private const string TrialServer = "https://www.trial-server.example/freetrial/";

        private IXRARIXProduct m_MyIXRARIXProduct;
        private string m_MyProductName;
        private DateTime m_MyUnlockDate;

        /// <summary>
        /// Reading the record here lets a new instance see what an earlier one registered or gave
        /// up.
        /// </summary>
        internal FreeTrialManager(IXRARIXProduct productType, int versionMajor, DateTime productDate)
        {
            m_MyIXRARIXProduct = productType;
            m_MyProductName = SoloProducts.Name(m_MyIXRARIXProduct);
            ReadTrialRecord();
        }

        internal FreeTrialState FreeTrialState { get; private set; }

        internal string Email { get; private set; }

        /// <summary>
        /// Why the trial was given up; null while it was not.
        /// </summary>
        internal string DisabledReason { get; private set; }

        /// <summary>
        /// Counts whole days from the server's unlock date to SecureDate.Today, and only in the
        /// states where that date was set. For example, a trial unlocked on the 1st gives 3 on the
        /// 4th.
        /// </summary>
        internal int DaysUsed
        {
            get
            {
                if (FreeTrialState.Unlocked != FreeTrialState && FreeTrialState.Expired != FreeTrialState)
                    return 0;
                return (SecureDate.Today.Date - m_MyUnlockDate.Date).Days;
            }
        }

        internal void QueryLicenseServerForStatus()
        {
            // A trial given up stays disabled, whatever the server says.
            if (FreeTrialState.Disabled != FreeTrialState)
                AskTrialServer("status", null);
        }

        /// <summary>
        /// The email is stored and the state set before the server is asked, so Registered survives
        /// a restart even when no answer comes.
        /// </summary>
        internal void StartFreeTrial(string email)
        {
            Email = email;
            WriteTrialRecord("FreeTrialEmail", Email);
            FreeTrialState = FreeTrialState.Registered;
            AskTrialServer("register", null);
        }

        /// <summary>
        /// The code goes only to the server; the state changes only if the server answers with a
        /// state name.
        /// </summary>
        internal void FinishFreeTrial(string unlockCode)
        {
            AskTrialServer("unlock", unlockCode);
        }

        /// <summary>
        /// Storing the reason makes Disabled outlast restarts, because ReadTrialRecord checks the
        /// reason before the email.
        /// </summary>
        internal void GiveUp()
        {
            DisabledReason = "The unlock code was entered wrongly three times. Please contact IXRARIX Sales (sales@vendor.example).";
            WriteTrialRecord("FreeTrialDisabled", DisabledReason);
            FreeTrialState = FreeTrialState.Disabled;
        }

        /// <summary>
        /// The expiry is the unlock date plus 10 days; before the server sends an unlock date, this
        /// is DateTime.MinValue plus 10 days.
        /// </summary>
        internal LicenseeResult GetLicensee()
        {
            // Trials are fully functional.
            return new LicenseeResult(LicenseType.FreeTrial, ProductLevel.Advanced, "", Email, Email, 0, m_MyUnlockDate.AddDays(TrialDays), false, false);
        }

        /// <summary>
        /// The product name is appended directly, so AppRegistryPath must end with its own
        /// separator.
        /// </summary>
        private string TrialRegistryPath
        {
            get { return SoloManager.AppRegistryPath + m_MyProductName; }
        }

        private void ReadTrialRecord()
        {
            try
            {
                // OpenSubKey gives null for a missing key, which leaves Email and DisabledReason
                // null and the state NotStarted; a registry error is logged and treated the same
                // way.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(TrialRegistryPath);
                if (key != null)
                {
                    Email = (string)key.GetValue("FreeTrialEmail");
                    DisabledReason = (string)key.GetValue("FreeTrialDisabled");
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "FreeTrialManager.ReadTrialRecord()");
            }

            // No registry value unlocks a trial: only the free-trial server does.
            if (!string.IsNullOrEmpty(DisabledReason))
                FreeTrialState = FreeTrialState.Disabled;
            else if (!string.IsNullOrEmpty(Email))
                FreeTrialState = FreeTrialState.Registered;
            else
                FreeTrialState = FreeTrialState.NotStarted;
        }

        private void WriteTrialRecord(string name, string value)
        {
            try
            {
                // CreateSubKey opens the key or creates it; on an error the value is only logged,
                // not stored, and the in-memory state still changes.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialRegistryPath);
                if (key != null)
                {
                    key.SetValue(name, value);
                }
            }
            catch (Exception exception)
            {
                LicenseManager.LogException(exception, "FreeTrialManager.WriteTrialRecord()");
            }
        }

        /// <summary>
        /// The server answers with one line: a FreeTrialState name, and after Unlocked the date the
        /// trial was unlocked. Without an answer the state stays as the local record gives it.
        /// </summary>
        private void AskTrialServer(string request, string unlockCode)
        {
            // The email is escaped, and a missing email is sent as an empty value; an unlock code
            // is appended only when one is given.
            string url = string.Format("{0}{1}?product={2}&email={3}", TrialServer, request, SoloProducts.ProductId(m_MyIXRARIXProduct), Uri.EscapeDataString(Email ?? ""));
            if (unlockCode != null)
                url += "&code=" + Uri.EscapeDataString(unlockCode);

            // When there is no answer, the state stays as it was.
            string answer = Internet.DownloadString(url);
            if (answer == null)
                return;

            string[] words = answer.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // The first word must exactly match a FreeTrialState member name; any other answer is
            // ignored.
            if (words.Length == 0 || Array.IndexOf(Enum.GetNames(typeof(FreeTrialState)), words[0]) < 0)
                return;

            FreeTrialState state = (FreeTrialState)Enum.Parse(typeof(FreeTrialState), words[0]);
            if (FreeTrialState.Unlocked == state)
            {
                DateTime unlocked;
                // An Unlocked answer without a date readable in the invariant culture is ignored
                // as a whole, so neither the state nor the unlock date changes.
                if (words.Length < 2 || !DateTime.TryParse(words[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out unlocked))
                    return;
                m_MyUnlockDate = unlocked;
                // Only more than 10 days counts as expired: a trial unlocked on the 1st is still
                // Unlocked on the 11th (10 days) and Expired on the 12th (11 days).
                if ((SecureDate.Today.Date - m_MyUnlockDate.Date).Days > TrialDays)
                    state = FreeTrialState.Expired;
            }
            FreeTrialState = state;
        }
    }
}
