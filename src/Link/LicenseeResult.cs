/*
 * Holds one licensee's details for display and checks: type, level, company, engineer, email,
 * license ID, maintenance expiry and an offline flag. The constructor sets these, while
 * ProductName, SeatCount and Suite keep their defaults until code in this assembly assigns them.
 */
using System;
using IXRARIX.Licensing;
namespace IXRARIX.Link
{
	public class LicenseeResult
	{
		public LicenseType License { get; private set; }
		public int LicenseID { get; private set; }
		public ProductLevel Level { get; private set; }
		public string Company { get; private set; }
		public string Engineer { get; private set; }
		public string Email { get; private set; }
		public DateTime MaintenanceExpires { get; private set; }
		public bool Offline { get; private set; }
		public string Type { get; private set; }
		/// <summary>
		/// These three setters are internal because the constructor leaves them at their defaults.
		/// </summary>
		public string ProductName { get; internal set; }
		public int SeatCount { get; internal set; }
		public SoloSuiteProduct Suite { get; internal set; }
		internal LicenseeResult(LicenseType type, ProductLevel level, string company, string engineer, string email, int licenseID, DateTime expirationDate, bool offline, bool subscription)
		{
			this.License = type;
			this.Level = level;
			this.Company = company;
			this.Engineer = engineer;
			this.Email = email;
			this.LicenseID = licenseID;
			this.MaintenanceExpires = expirationDate;
			this.Offline = offline;
			// Only the label is kept; true gives "Subscription" and false gives "Perpetual
			// License".
			this.Type = (subscription ? "Subscription" : "Perpetual License");
		}
	}
}
