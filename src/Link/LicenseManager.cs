using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;
using IXRARIX.Licensing;
namespace IXRARIX.Link
{
	/// <summary>
	/// Front end over the workstation/dongle manager and the free-trial manager; the licensee it
	/// holds decides whether the product may run.
	/// </summary>
	internal class LicenseManager
	{
		internal LicenseeResult GetLicensee()
		{
			return this.licensee;
		}
		internal bool LicenseOkay(string company, string professional, string email, DateTime expires)
		{
			// Compares against SecureDate rather than the system clock; the license applies only
			// strictly before the expiry instant, so equal to expires fails.
			int num = DateTime.Compare(SecureDate.GetNow(), expires);
			if (num < 0)
			{
				this.licensee = new LicenseeResult(LicenseType.BetaTest, ProductLevel.AnalysisOnly, company, professional, email, 0, expires, false, false);
				return true;
			}
			return false;
		}
		internal bool VerifyLicense()
		{
			// When the workstation or dongle check fails, the trial status is queried and the
			// welcome dialog shown before the result is read below, so a license activated from
			// that dialog is picked up here.
			if (!this.solo.VerifyWorkstationAndDongle())
			{
				this.freetrial.QueryLicenseServerForStatus();
				this.freeTrialPurchased = this.solo.ExitWithRestart();
				this.ShowWelcomeDialog();
			}
			// A workstation or dongle result takes precedence over an unlocked trial.
			if (SoloStatus.HaveResult == this.solo.SoloStatus)
			{
				this.licensee = this.solo.GetLicensee();
				this.ShowExpirationDialogIfNecessary();
			}
			else if (FreeTrialState.Unlocked == this.freetrial.FreeTrialState)
			{
				this.licensee = this.freetrial.GetLicensee();
			}
			// True only if one of the paths above or LicenseOkay set a licensee.
			return this.GetLicensee() != null;
		}
		internal bool FreeTrialPurchased()
		{
			return this.freeTrialPurchased;
		}
		internal void SetUpdateProxy(string address, string bypass)
		{
			this.solo.DetectProxyServer();
			UpdateManager.ConfigureUpdater(this.ProductName, address, bypass);
		}
		internal void ShowLicense()
		{
			if (this.GetLicensee() != null)
			{
				Nullable<bool> flag = new LicenseInformationDialog(this).ShowDialog();
				return;
			}
			MessageBox.Show("There is no license for " + this.ProductNameAndVersion);
		}
		internal static void LogCrash(Exception ex, string explanation = null)
		{
			// The explanation is passed on only when it is null or empty.
			if (string.IsNullOrEmpty(explanation))
			{
				LicenseManager.report.ConfirmedCrashed(explanation);
			}
			LicenseCrashReport.SendCrashReport(LicenseManager.report, ex);
		}
		internal LicenseManager(IXRARIXProduct product, int version, DateTime expirationDate)
		{
			this.product = product;
			this.productVersion = version;
			this.solo = new SoloManager(product, version, expirationDate);
			this.freetrial = new FreeTrialManager(product, version, expirationDate);
			LicenseManager.report = new CrashInformation(SoloProducts.Name(product), version, expirationDate);
		}
		internal IXRARIXProduct GetProduct()
		{
			return this.product;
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
				return SoloProducts.Version(this.product);
			}
		}
		internal FreeTrialState GetFreeTrialState()
		{
			return this.freetrial.FreeTrialState;
		}
		internal double GetFreeTrialProgress()
		{
			// Ten trial days make 100 percent, so 5 days used gives 50.0; more than 10 days
			// exceeds 100.
			return 100.0 * (double)this.freetrial.DaysUsed / 10.0;
		}
		internal string GetFreeTrialEndDate()
		{
			return this.freetrial.GetFreeTrialEndDate();
		}
		internal void StartFreeTrial(string fullname)
		{
			this.freetrial.StartFreeTrial(fullname);
		}
		internal void FinishFreeTrial(string email)
		{
			this.freetrial.FinishFreeTrial(email);
		}
		internal void PurchaseLicenseFromFreeTrial()
		{
			this.freetrial.RequestPurchase();
		}
		internal SoloStatus GetSoloStatus()
		{
			return this.solo.SoloStatus;
		}
		internal string GetLicenseeExpiredMessage()
		{
			return this.solo.GetLicenseeExpiredMessage();
		}
		internal string GetLicenseeSoloMessage()
		{
			return this.solo.GetLicenseeSoloMessage();
		}
		internal string GetLicenseeEditionMessage()
		{
			return this.solo.GetLicenseeEditionMessage();
		}
		internal bool ActivateSoloLicense(string serial, string reason)
		{
			return this.solo.ActivateSoloLicense(serial, reason);
		}
		internal bool ActivateSoloRemote(string serial, int seats, string reason)
		{
			return this.solo.ActivateSoloRemote(serial, seats, reason);
		}
		internal bool RemoveSoloLicense(int authorization, string reason)
		{
			return this.solo.RemoveSoloLicense(authorization, reason);
		}
		internal void ExitIfNecessary()
		{
			if (!this.solo.ExitIfNecessary())
			{
				// Any exit here uses code -1.
				Environment.Exit(-1);
			}
		}
		internal bool ExitIfExpired()
		{
			if (this.solo.ExitIfLicenseExpired())
			{
				Environment.Exit(-1);
			}
			return false;
		}
		internal void RefreshLicenseFromServer()
		{
			this.solo.QueryLicenseServerForLicense();
		}
		internal string GetSoloRegistrationCode()
		{
			return this.solo.GetSoloRegistrationCode();
		}
		private void ShowWelcomeDialog()
		{
			Nullable<bool> flag = new WelcomeDialog(this).ShowDialog();
			// Only an explicit false ends the process; a null result from a closed dialog lets
			// startup go on.
			if (flag != null && !flag.Value)
			{
				Environment.Exit(-1);
			}
		}
		private void ShowExpirationDialogIfNecessary()
		{
			DateTime maintenanceExpires = this.solo.GetLicensee().MaintenanceExpires;
			// Only a maintenance lapse of more than 30 days counts; the reminder date below limits
			// the dialog to once per 30 days.
			if (maintenanceExpires < SecureDate.GetNow().AddDays(-30.0))
			{
				TimeSpan timeSpan = SecureDate.GetNow() - maintenanceExpires;
				// More than 1400 days since maintenance expired turns on the flag handed to the
				// expired-license dialog.
				int num = 1400;
				bool flag = timeSpan.TotalDays > (double)num;
				DateTime renotify = this.GetRenotify();
				if (renotify <= SecureDate.GetNow())
				{
					// The next reminder date is stored before the dialog opens, so closing the
					// dialog in any way still waits 30 days.
					this.SetRenotify();
					new ExpiredLicenseDialog(this, flag).ShowDialog();
				}
			}
		}
		private void SetRenotify()
		{
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(LicenseManager.ixrarix);
				if (registryKey != null)
				{
					DateTime now = SecureDate.GetNow();
					DateTime dateTime = now.AddDays(30.0);
					// Stored with the current culture's ToString and read back with
					// DateTime.Parse, so both must run under the same culture.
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
			// A fixed past date means "due now" when no reminder is stored.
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
