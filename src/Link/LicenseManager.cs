/*
 * Decides which licence the application runs under for one product and version by combining a solo
 * (product-key) manager and a free-trial manager. VerifyLicense primes the solo manager. If that
 * fails, it asks the trial server for status and shows a welcome dialog that may end the process,
 * then takes the licensee from the solo manager or else from an unlocked trial. The rest of the
 * application reads the chosen licensee through License, and most other members forward straight
 * to one of the two managers. Reminders about expired maintenance are throttled through a per-user
 * registry value.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;
using IXRARIX.Licensing;
namespace IXRARIX.Link
{
	internal class LicenseManager
	{
		internal LicenseeResult License
		{
			get
			{
				return this.licensee;
			}
		}
		/// <summary>
		/// Sets an analysis-only beta licensee with license ID 0 only while the secure date is
		/// strictly before expires; on or after that day it returns false and leaves any earlier
		/// licensee untouched.
		/// </summary>
		internal bool IsBetaTester(string company, string professional, string email, DateTime expires)
		{
			int num = DateTime.Compare(SecureDate.Today, expires);
			if (num < 0)
			{
				this.licensee = new LicenseeResult(LicenseType.BetaTest, ProductLevel.AnalysisOnly, company, professional, email, 0, expires, false, false);
				return true;
			}
			return false;
		}
		internal bool VerifyLicense()
		{
			if (!this.solo.PrimeManagerForUse())
			{
				this.freetrial.QueryLicenseServerForStatus();
				// HaveProductKey later reports this value, captured after the server query and
				// before the welcome dialog.
				this.freeTrialPurchased = this.solo.IsExpired;
				// The dialog runs before the state checks below, so the checks read the managers'
				// state as the dialog leaves it.
				this.ShowWelcomeDialog();
			}
			// A solo result wins over an unlocked trial when both are present.
			if (SoloStatus.HaveResult == this.solo.SoloLicenseState)
			{
				this.licensee = this.solo.GetLicenseeInfo();
				this.ShowExpirationDialogIfNecessary();
			}
			else if (FreeTrialState.Unlocked == this.freetrial.FreeTrialState)
			{
				this.licensee = this.freetrial.GetLicensee();
			}
			// True only if one of the paths above or IsBetaTester set a licensee.
			return this.License != null;
		}
		internal bool HaveProductKey()
		{
			return this.freeTrialPurchased;
		}
		internal void OnExit(string updateCode, string currentVersion)
		{
			// The network seat is released before the update check starts.
			this.solo.ReleaseNetworkLicense();
			UpdateManager.CheckForUpdates(this.ProductName, updateCode, currentVersion);
		}
		internal void ShowLicenseInformation()
		{
			if (this.License != null)
			{
				new LicenseInformationDialog(this).ShowDialog();
				return;
			}
			MessageBox.Show("There is no license for " + this.ProductNameAndVersion);
		}
		internal static void LogException(Exception ex, string explanation = null)
		{
			// The explanation, when given, becomes the report's log text.
			if (!string.IsNullOrEmpty(explanation))
			{
				LicenseManager.report.Log = explanation;
			}
			LicenseCrashReport.SendCrashReport(LicenseManager.report, ex);
		}
		/// <summary>
		/// Both managers get the same product, version and expiration date.
		/// </summary>
		internal LicenseManager(IXRARIXProduct product, int version, DateTime expirationDate)
		{
			this.product = product;
			this.productVersion = version;
			this.solo = new SoloManager(product, version, expirationDate);
			this.freetrial = new FreeTrialManager(product, version, expirationDate);
			// The report is static, so every instance shares it and the most recently constructed
			// manager decides what LogException sends.
			LicenseManager.report = new CrashInformation(SoloProducts.Name(product), version, expirationDate);
		}
		internal int GetPid()
		{
			return SoloProducts.ProductId(this.product);
		}
		internal string ProductName
		{
			get
			{
				return SoloProducts.Name(this.product);
			}
		}
		internal string ProductNameAndVersion
		{
			get
			{
				return string.Format("{0} {1}.0", this.ProductName, this.productVersion);
			}
		}
		internal int ProductVersion
		{
			get
			{
				return this.productVersion;
			}
		}
		internal FreeTrialState FreeTrialStatus()
		{
			return this.freetrial.FreeTrialState;
		}
		internal double GetTrialPercentRemaining()
		{
			// Ten trial days make 100 percent, so 5 days used leaves 50.0; more than 10 days
			// used goes below zero.
			return 100.0 * (10.0 - (double)this.freetrial.DaysUsed) / 10.0;
		}
		internal string GetEmail()
		{
			return this.freetrial.Email;
		}
		internal void RegisterTrial(string email)
		{
			this.freetrial.StartFreeTrial(email);
		}
		internal void UnlockTrial(string unlockCode)
		{
			this.freetrial.FinishFreeTrial(unlockCode);
		}
		internal void RemoveFreeTrial()
		{
			this.freetrial.GiveUp();
		}
		internal string WhyState
		{
			get
			{
				return this.freetrial.DisabledReason;
			}
		}
		internal SoloStatus GetSoloStatus()
		{
			return this.solo.SoloLicenseState;
		}
		internal string LastErrorMessage()
		{
			return this.solo.GetLastError();
		}
		internal string NetworkShareFolder()
		{
			return this.solo.NetworkPath;
		}
		internal string GetDefaultShareDirPath()
		{
			return this.solo.LastNetworkShare();
		}
		internal bool TryLicenseViaNetwork(string sharePath, string engineerName)
		{
			return this.solo.SetEngineerContact(sharePath, engineerName);
		}
		internal bool ActivateNetwork(string sharePath, int licenseID, string password)
		{
			return this.solo.Activate(sharePath, licenseID, password);
		}
		internal bool ActivateSolo(int licenseID, string password)
		{
			return this.solo.ReactivateLicense(licenseID, password);
		}
		internal void Disconnect()
		{
			// ExitNow releases the seat, forgets the share and exits with code -1.
			this.solo.ExitNow();
		}
		internal bool Disable()
		{
			// On success the process exits with -1, so the method only ever returns false.
			if (this.solo.DeactivateLocal())
			{
				Environment.Exit(-1);
			}
			return false;
		}
		internal void RefreshLicense()
		{
			this.solo.RefreshSubject();
		}
		internal string InstallationIdentifier()
		{
			return this.solo.InstallationID;
		}
		private void ShowWelcomeDialog()
		{
			Nullable<bool> flag = new WelcomeDialog(this).ShowDialog();
			// Only an explicit false ends the process; a null result lets start-up continue.
			if (flag != null && !flag.Value)
			{
				Environment.Exit(-1);
			}
		}
		private void ShowExpirationDialogIfNecessary()
		{
			DateTime maintenanceExpires = this.solo.GetLicenseeInfo().MaintenanceExpires;
			// Acts only when maintenance lapsed more than 30 days ago; for example, 45 days ago
			// passes, 20 days does not.
			if (maintenanceExpires < SecureDate.Today.AddDays(-30.0))
			{
				TimeSpan timeSpan = SecureDate.Today - maintenanceExpires;
				int num = 1400;
				// The flag is true once maintenance is more than 1400 days past, and the dialog
				// receives it.
				bool flag = timeSpan.TotalDays > (double)num;
				DateTime renotify = this.GetRenotify();
				// The next reminder is saved before the dialog opens, so it is deferred whatever
				// the user does in the dialog.
				if (renotify <= SecureDate.Today)
				{
					this.SetRenotify();
					new ExpiredLicenseDialog(this, flag).ShowDialog();
				}
			}
		}
		private void SetRenotify()
		{
			// Registry errors are swallowed; if the value can't be written, the reminder is not
			// deferred and can show again on the next check.
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(LicenseManager.ixrarix);
				if (registryKey != null)
				{
					DateTime now = SecureDate.Today;
					DateTime dateTime = now.AddDays(30.0);
					// Stored with the current culture's ToString and read back by DateTime.Parse
					// in GetRenotify, so both depend on the same culture settings.
					registryKey.SetValue(LicenseManager.notify, dateTime.ToString());
				}
			}
			catch
			{
			}
		}
		private DateTime GetRenotify()
		{
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(LicenseManager.ixrarix);
				if (registryKey != null)
				{
					string text = (string)registryKey.GetValue(LicenseManager.notify);
					if (!string.IsNullOrEmpty(text))
					{
						return DateTime.Parse(text);
					}
				}
			}
			catch
			{
			}
			// A missing key, empty value or parse failure falls back to a fixed past date, which
			// lets the reminder show.
			return new DateTime(2017, 2, 1);
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private LicenseeResult licensee;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool freeTrialPurchased;
		private IXRARIXProduct product;
		private int productVersion;
		private static CrashInformation report;
		private SoloManager solo;
		private FreeTrialManager freetrial;
		private static readonly string ixrarix = "Software\\IXRARIX\\";
		private static readonly string notify = "NotifyExpired";
	}
}
