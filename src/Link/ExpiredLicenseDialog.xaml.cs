/*
 * Tells the user that maintenance on their licence has expired, filling every label once in the
 * constructor from a LicenseManager. Product, company, engineer, installation ID and a red expiry
 * date are copied in, and a stronger dark-red warning replaces the error text when nearDeath is
 * true; hyperlinks open a browser and OK closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using IXRARIX.Licensing;

namespace IXRARIX.Link
{
    /// <summary>
    /// Interaction logic for ExpiredLicenseDialog.xaml
    /// </summary>
	internal partial class ExpiredLicenseDialog : System.Windows.Window
	{
        internal ExpiredLicenseDialog(LicenseManager manager, bool nearDeath)
            : base()
		{

			this.InitializeComponent();

             LicenseeResult licensee = manager.License;
            // A null License sets only the product and an error text, so the other labels keep
            // whatever the XAML gives them.
            if (licensee == null)
            {
                ProductLabel.Content = manager.ProductNameAndVersion;
                CompanyLabel.Content = "Bad License? No Result!";
            }
            else
            {
                ProductLabel.Content = manager.ProductNameAndVersion ?? "";
                CompanyLabel.Content = licensee.Company;
                EngineerLabel.Content = licensee.Engineer;

                InstallationIDLabel.Content = "Installation ID: " + manager.InstallationIdentifier();
                
				string sDate = licensee.MaintenanceExpires.ToShortDateString();
				ExpirationLabel.Foreground = new SolidColorBrush(Colors.Red);
				ExpirationLabel.Content = "Maintenance Expired " + sDate;
                if (nearDeath)
                {
                    ErrorText.Text =
                        "This product is near 'death'. Afterward, it will not be supported by IXRARIX, in any way. Please consider upgrading today.";
                    ErrorText.Foreground = new SolidColorBrush(Colors.DarkRed);
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
			// Passes the product label text along with the link's absolute URI; marking the event
			// handled stops WPF from also navigating on its own.
			Licensing.Internet.LaunchBrowser(ProductLabel.Content.ToString(), e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
