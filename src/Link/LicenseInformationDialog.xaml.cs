/*
 * Shows the current licence's details and offers actions that depend on its type. SetupLabels
 * fills the labels from LicenseManager.License and runs when the window loads and again after a
 * refresh, so it first collapses the type-specific controls and lets each licence type reveal its
 * own. The buttons ask the manager to disconnect, refresh or deactivate, and OK applies an
 * engineer rename for network licences before closing. Escape closes the window through the
 * PreviewKeyDown handler hooked in the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using IXRARIX.Licensing;

namespace IXRARIX.Link
{
	/// <summary>
	/// Interaction logic for LicenseInformationDialog.xaml
	/// </summary>
	internal partial class LicenseInformationDialog : System.Windows.Window
	{
		/// <summary>
		/// Read again on every refresh and button click; LicenseManager.License is read afresh
		/// each time.
		/// </summary>
		LicenseManager manager;

		internal LicenseInformationDialog(LicenseManager mgr)
			: base()
		{
			this.InitializeComponent();
			// The preview stage tunnels from the window down, so the window sees Escape before a
			// focused text box can handle it.
			this.PreviewKeyDown += LicenseInformationDialog_PreviewKeyDown;
			manager = mgr;
		}

		private void LicenseInformationDialog_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		private void SetupLabels()
		{
			LicenseeResult licensee = manager.License;
			// Returning here skips both the visibility reset and the type switch, so only the
			// product and the error text change.
			if (licensee == null)
			{
				ProductLabel.Content = manager.ProductNameAndVersion;
				CompanyLabel.Content = "Bad License? No Result!";
				return;
			}
			
			ProductLabel.Content = manager.ProductNameAndVersion;
			CompanyLabel.Content = licensee.Company;
			EngineerLabel.Content = licensee.Engineer;
			// The editable copy of the engineer name; OKButton_Click compares it with
			// License.Engineer to detect a rename.
			NetworkEngineerText.Text = licensee.Engineer;
			ShareFolderText.Content = manager.NetworkShareFolder();
			
			InstallationIDLabel.Content = "Installation ID: " + manager.InstallationIdentifier();
			// maintInfo feeds the maintenance line for single-user and network licences: a date
			// before SecureDate.Today gives "Maintenance Expired: <date>" in red, while a date of
			// today or later gives "Maintenance through: <date>" in blue.
			string maintInfo = "through";
			string sDate = licensee.MaintenanceExpires.ToShortDateString();

			if (licensee.MaintenanceExpires < SecureDate.Today)
			{
				ExpirationLabel.Foreground = new SolidColorBrush(Colors.Red);
				maintInfo = "Expired";
			}
			else
			{
				ExpirationLabel.Foreground = new SolidColorBrush(Colors.Blue);
			}
			// Generic text; each listed case except None overwrites it, so it remains only for
			// licence types the switch does not name.
			ExpirationLabel.Content = "Expires " + sDate;

			// Reset before the switch so that, on a refresh, controls revealed for one licence
			// type do not stay visible if the type changes; each case then turns on only what it
			// needs.
			LicenseActionsPanel.Visibility = System.Windows.Visibility.Collapsed;
			NetworkEngineerText.Visibility = System.Windows.Visibility.Collapsed;
			InformationText.Visibility = System.Windows.Visibility.Collapsed;

			// Reads License again rather than using licensee; both must refer to the same licence
			// or the labels and visibility will disagree.
			switch (manager.License.License)
			{
				case LicenseType.None:
					// A licence of type None ends the whole process with exit code -1 instead of
					// showing the dialog.
					System.Environment.Exit(-1);
					break;

				case LicenseType.BetaTest:
					LicenseTypeLabel.Content = "Beta Test for " + licensee.Email;
					ExpirationLabel.Content = "Testing Ends: " + sDate;
					break;

				case LicenseType.FreeTrial:
					LicenseTypeLabel.Content = "Free Trial for " + licensee.Email;
					ExpirationLabel.Content = "Expires: " + sDate;
					break;

				case LicenseType.Educational:
					LicenseTypeLabel.Content = "For Educational Use Only";
					ExpirationLabel.Content = "Expires: " + sDate;
					break;

				case LicenseType.SingleUser:
					LicenseActionsPanel.Visibility = System.Windows.Visibility.Visible;
					LicenseTypeLabel.Content = string.Format("Single User License #{0}", licensee.LicenseID);
					ExpirationLabel.Content = "Maintenance " + maintInfo + ": " + sDate;
					// Single-user licences keep the deactivate button but lose the network
					// disconnect button.
					DisconnectNetworkButton.Visibility = System.Windows.Visibility.Collapsed;
					InformationText.Visibility = System.Windows.Visibility.Visible;
					InstallationIDLabel.Visibility = System.Windows.Visibility.Visible;
					break;

				case LicenseType.NetworkUser:
					string offline = "";
					// An offline network licence hides Refresh (Hidden keeps its layout space) and
					// adds a suffix to the type label, e.g. "Network License #42 (Offline)".
					if (licensee.Offline)
					{
						RefreshButton.Visibility = System.Windows.Visibility.Hidden;  // When offline - no option to refresh
						offline = "(Offline)";
					}
					ShareFolderText.Visibility = System.Windows.Visibility.Visible;
					LicenseActionsPanel.Visibility = System.Windows.Visibility.Visible;
					LicenseTypeLabel.Content = string.Format("Network License #{0} {1}", licensee.LicenseID, offline);
					ExpirationLabel.Content = "Maintenance " + maintInfo + ": " + sDate;
					// Network licences show the engineer in an editable text box instead of the
					// label and hide the deactivate button; OKButton_Click picks up an edited
					// name.
					EngineerLabel.Visibility = System.Windows.Visibility.Collapsed;
					NetworkEngineerText.Visibility = System.Windows.Visibility.Visible;
					DeactivateButton.Visibility = System.Windows.Visibility.Collapsed;
					InstallationIDLabel.Visibility = System.Windows.Visibility.Visible;
					break;
			}
		}
		
		private void DisconnectNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            // The notice is shown first; Disconnect runs only after the user dismisses the message
            // box.
            string message = manager.ProductName + " will now disconnect and exit. Please restart to enter a license or re-connect.";
            MessageBox.Show(message, manager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
            manager.Disconnect();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Refreshing first lets SetupLabels read the updated License; the message that follows
            // asks for a restart for the rest of the changes.
            manager.RefreshLicense();
            SetupLabels();

			string message = "Please exit " + manager.ProductName + " for all changes to take effect.";
			MessageBox.Show(message, manager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void DisableButton(object sender, RoutedEventArgs e)
		{
			// Network licences get a warning that every user on the network loses the licence; No
			// is the default button, and any answer other than No goes on to Disable.
			string message = ( (LicenseType.NetworkUser == manager.License.License)
				? "Deactivating removes the license for everyone on the network! Continue anyway?"
				: "Are you sure you wish to remove the license from this machine?"
			);
			MessageBoxResult result = MessageBox.Show(message, manager.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
			if (MessageBoxResult.No == result)
				return;

			bool ok = manager.Disable();
			if (!ok)
			{
				// LastErrorMessage() may be null, so a generic message pointing to the portal is used
				// instead.
				string reason = manager.LastErrorMessage() ?? "Unable to deactivate. Deactivate in Self Service Portal.";
				MessageBox.Show(reason, manager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void LicenseInformationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            SetupLabels();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Licensing.Internet.LaunchBrowser(manager.ProductNameAndVersion, e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only network licences have the editable engineer box; every other type just closes.
            if (LicenseType.NetworkUser == manager.License.License)
            {
                // An unchanged name needs no reconnect. An empty name keeps the dialog open with a
                // warning, as does a failed TryLicenseViaNetwork with the current share folder and
                // new name; only success shows the restart notice and then closes.
                if (NetworkEngineerText.Text != manager.License.Engineer)
                {
                    if (string.IsNullOrEmpty(NetworkEngineerText.Text))
                    {
                        MessageBox.Show("Please enter an engineer name to use in reports.", manager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    bool ok = manager.TryLicenseViaNetwork(manager.NetworkShareFolder(), NetworkEngineerText.Text);
                    if (!ok)
                    {
                        MessageBox.Show("Unable to connect to network license", manager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    string message = "Please exit " + manager.ProductName + " for all changes to take effect.";
                    MessageBox.Show(message, manager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            Close();
        }
    }
}
