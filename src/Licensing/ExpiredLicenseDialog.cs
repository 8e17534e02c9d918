/*
 * Shows a window saying the license's maintenance period has ended. It fills labels from the
 * manager's license result, its product name and its installation identifier. When the flag is
 * set, it also shows a dark red end-of-support warning. A hyperlink handler opens the clicked link
 * in a browser, and OK closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using IXRARIX.Link;

namespace IXRARIX.Licensing
{
   internal partial class ExpiredLicenseDialog : Window
   {
      internal ExpiredLicenseDialog(LicenseManager manager, // NO NULLS! Must own
                                    bool death)                      // Time To Upgrade! Y?N
      {
         InitializeComponent();

         LicenseeResult lr = manager.License;
         // With no license result, only the product and company labels are set; the engineer,
         // installation ID and expiration labels keep their layout defaults.
         if (lr == null)
         {
            ProductLabel.Content= manager.ProductNameAndVersion;
            CompanyLabel.Content = "Bad License? No Result!";
            return;
         }

         ProductLabel.Content = manager.ProductNameAndVersion;
         CompanyLabel.Content = lr.Company;
         EngineerLabel.Content = lr.Engineer;

         InstallationIDLabel.Content = string.Format("Installation ID: {0}", manager.InstallationIdentifier());

         // The short date format follows the current culture.
         string expired = lr.MaintenanceExpires.ToShortDateString();
         ExpirationLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
         ExpirationLabel.Content = string.Format("Maintenance Expired {0}", expired);

         if (death)
         {
            ErrorText.Text = "This product is near 'death'. Afterward, it will not be supported by IXRARIX, in any way. Please consider upgrading today.";
            ErrorText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed);
         }
      }
      void OnGoToIXRARIXWeb(object sender,System.Windows.Navigation.RequestNavigateEventArgs e)
      {
         // Hands over the product label text along with the link's absolute URI, then marks the
         // event handled so it does not route any further.
         Internet.LaunchBrowser(ProductLabel.Content.ToString(),e.Uri.AbsoluteUri);
         e.Handled= true;
      }
      void OnOK(object sender,RoutedEventArgs e) { Close(); }
   }
}
