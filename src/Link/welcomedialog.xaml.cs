/*
 * A licensing welcome window that decides which page to show from the license manager's solo and
 * free-trial status, then lets the user start or continue a trial, register an email, unlock a
 * trial, activate a license or connect to a network share. The constructor fills fields from the
 * LicenseManager and calls ChooseDialog to set _state. Window_Loaded then calls SelectPage, which
 * builds the visible page from _state. Button handlers either change _state and call SelectPage
 * again, or call into the LicenseManager and close the window with DialogResult true on success.
 * _state, _licMgr and _accessFailures are the only state shared across handlers, and ChooseDialog
 * must run before SelectPage, because SelectPage only reads _state.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;

namespace IXRARIX.Link
{
    internal partial class WelcomeDialog : Window, IComponentConnector
    {
        /// <summary>
        /// Each value selects one page layout in SelectPage; ChooseDialog sets the value from
        /// license status, and the button handlers set it directly when the user moves between
        /// pages.
        /// </summary>
        private enum State
        {
            NewInstall,
            ContinueTrial,
            SetupTrial,
            ExpiredTrial,
            ActivateLicense,
            NoNetworkSeats,
            NetworkLicenseMissing
        }

        /// <summary>
        /// Sets the owner and text fields but does not build the page; SelectPage runs later from
        /// Window_Loaded, so the first page reflects the state chosen here at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal WelcomeDialog(LicenseManager lm)
        {
            InitializeComponent();
            Window mainWindow = null;
            if (Application.Current != null)
            {
                mainWindow = Application.Current.MainWindow;
            }
            // The owner is set only when the main window is a different window, because WPF
            // rejects a window as its own owner; without an owner the dialog stays on top and
            // centers on the screen instead.
            if (mainWindow != null && mainWindow != this)
            {
                base.Owner = mainWindow;
                base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                Topmost = true;
                base.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            _licMgr = lm;
            PurchaseButton.Content = $"Buy {_licMgr.ProductName}";
            base.Title = $"Welcome to {_licMgr.ProductName}";
            ProductName.Content = _licMgr.ProductNameAndVersion ?? "";
            EmailBox.Text = _licMgr.GetEmail() ?? "";
            ShareFolder.Text = _licMgr.NetworkShareFolder();
            ShareFolderName.Content = _licMgr.NetworkShareFolder();
            // A share folder value of "xx" or an empty value is treated as having no network
            // folder: the text box gets the default path and the label shows a connection hint.
            // Otherwise both show the configured folder.
            if ("xx" == _licMgr.NetworkShareFolder() || string.IsNullOrEmpty(_licMgr.NetworkShareFolder()))
            {
                ShareFolder.Text = _licMgr.GetDefaultShareDirPath();
                ShareFolderName.Content = "Unable to connect? Check network and restart.";
            }
            else
            {
                ShareFolder.Text = _licMgr.NetworkShareFolder();
                ShareFolderName.Content = _licMgr.NetworkShareFolder();
            }
            // The primary flag makes a Registered trial open on the button page (NewInstall)
            // rather than the unlock page.
            ChooseDialog(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any wait cursor left set before the window appeared, so the user gets a
            // normal pointer on the first page.
            Mouse.OverrideCursor = null;
            SelectPage();
        }

        /// <summary>
        /// Network seat problems from GetSoloStatus take priority over trial status. HaveResult
        /// closes the window and leaves _state unchanged. All other solo results fall through to
        /// the trial status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChooseDialog(bool primary)
        {
            switch (_licMgr.GetSoloStatus())
            {
                case Licensing.SoloStatus.OutOfNetworkSeats:
                    _state = State.NoNetworkSeats;
                    return;
                case Licensing.SoloStatus.NetworkLicenseMissing:
                    _state = State.NetworkLicenseMissing;
                    return;
                case Licensing.SoloStatus.HaveResult:
                    Close();
                    return;
                default:
                    switch (_licMgr.FreeTrialStatus())
                    {
                        case Licensing.FreeTrialState.NotStarted:
                            _state = State.NewInstall;
                            return;
                        // Registered breaks out of the inner switch to the assignment below; every
                        // other trial case returns directly.
                        case Licensing.FreeTrialState.Registered:
                            break;
                        case Licensing.FreeTrialState.Unlocked:
                            _state = State.ContinueTrial;
                            return;
                        case Licensing.FreeTrialState.Expired:
                        case Licensing.FreeTrialState.Disabled:
                            _state = State.ExpiredTrial;
                            return;
                        // Any trial status not listed here is handled like an expired trial.
                        default:
                            _state = State.ExpiredTrial;
                            return;
                    }
                    // Registered maps to NewInstall on the constructor's call (primary true) and
                    // to SetupTrial after RegisterEmail_Click (primary false), so a newly
                    // registered user goes straight to the unlock-code page.
                    _state = (primary ? State.NewInstall : State.SetupTrial);
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectPage()
        {
            // Every optional element is collapsed first so that nothing from the previous page
            // stays visible; each case then shows only what its page needs. Nothing follows the
            // switch, so break and return have the same effect.
            ButtonPanel.Visibility = Visibility.Collapsed;
            LicensePanel.Visibility = Visibility.Collapsed;
            FreeTrialPanel.Visibility = Visibility.Collapsed;
            ErrorText.Visibility = Visibility.Collapsed;
            InformationText.Visibility = Visibility.Collapsed;
            FreeTrialInformationText.Visibility = Visibility.Collapsed;
            FreeTrialProgress.Visibility = Visibility.Collapsed;
            switch (_state)
            {
                case State.NewInstall:
                    ButtonPanel.Visibility = Visibility.Visible;
                    // When a product key already exists, NewInstall also shows the last error (or
                    // an upgrade message) alongside the buttons.
                    if (_licMgr.HaveProductKey())
                    {
                        ErrorText.Text = _licMgr.LastErrorMessage() ?? "Need to upgrade the license";
                        ErrorText.Visibility = Visibility.Visible;
                        InformationText.Text = "You may wish to contact IXRARIX Sales (sales@vendor.example, 800.555.0199).";
                        InformationText.Visibility = Visibility.Visible;
                        return;
                    }
                    break;
                case State.ContinueTrial:
                    // The percentage is formatted with no decimals, so 37.6 shows as "38% percent
                    // of trial-days remaining".
                    FreeTrialButton.ToolTip = $"{_licMgr.GetTrialPercentRemaining():F0}% percent of trial-days remaining.";
                    FreeTrialText.Text = "Continue Free Trial";
                    FreeTrialButton.Background = new SolidColorBrush(Colors.LightGreen);
                    FreeTrialProgress.Value = _licMgr.GetTrialPercentRemaining();
                    FreeTrialProgress.Visibility = Visibility.Visible;
                    // The limit is strict: at 19.9 percent the bar turns red and the button
                    // orange, while at exactly 20 percent the button stays green.
                    if (_licMgr.GetTrialPercentRemaining() < 20.0)
                    {
                        FreeTrialProgress.Foreground = new SolidColorBrush(Colors.Red);
                        FreeTrialButton.Background = new SolidColorBrush(Colors.Orange);
                    }
                    ButtonPanel.Visibility = Visibility.Visible;
                    return;
                case State.ExpiredTrial:
                    // The trial button is disabled for both Expired and Disabled; only the text
                    // and the message differ between the two.
                    FreeTrialText.Foreground = new SolidColorBrush(Colors.IndianRed);
                    FreeTrialButton.IsEnabled = false;
                    if (Licensing.FreeTrialState.Disabled == _licMgr.FreeTrialStatus())
                    {
                        FreeTrialText.Text = "Free Trial is Disabled";
                        ErrorText.Text = "Product too old? Internet issue? Contact IXRARIX Sales (sales@vendor.example).";
                        ErrorText.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        FreeTrialText.Text = "Free Trial is Expired";
                        InformationText.Text = "Purchase with 30-day guarantee. Contact IXRARIX Sales (sales@vendor.example).";
                        InformationText.Visibility = Visibility.Visible;
                    }
                    ButtonPanel.Visibility = Visibility.Visible;
                    return;
                case State.ActivateLicense:
                    LicensePanel.Visibility = Visibility.Visible;
                    InformationText.Visibility = Visibility.Visible;
                    // The combo index picks which fields show. 0 hides them all and both action
                    // buttons; 1 shows ID and password with Activate; 2 shows engineer and share
                    // with Connect; 3 shows all four with Activate. Any other index, such as -1
                    // with nothing selected, leaves the previous visibility.
                    switch (LicenseTypeCombo.SelectedIndex)
                    {
                        case 0:
                            NetworkLicenseIDPanel.Visibility = Visibility.Hidden;
                            NetworkPasswordPanel.Visibility = Visibility.Hidden;
                            NetworkEngineerPanel.Visibility = Visibility.Hidden;
                            NetworkSharePanel.Visibility = Visibility.Hidden;
                            ActivateButton.Visibility = Visibility.Collapsed;
                            ConnectButton.Visibility = Visibility.Collapsed;
                            return;
                        case 1:
                            NetworkLicenseIDPanel.Visibility = Visibility.Visible;
                            NetworkPasswordPanel.Visibility = Visibility.Visible;
                            NetworkEngineerPanel.Visibility = Visibility.Hidden;
                            NetworkSharePanel.Visibility = Visibility.Hidden;
                            ActivateButton.Visibility = Visibility.Visible;
                            ConnectButton.Visibility = Visibility.Collapsed;
                            return;
                        case 2:
                            NetworkLicenseIDPanel.Visibility = Visibility.Hidden;
                            NetworkPasswordPanel.Visibility = Visibility.Hidden;
                            NetworkEngineerPanel.Visibility = Visibility.Visible;
                            NetworkSharePanel.Visibility = Visibility.Visible;
                            ActivateButton.Visibility = Visibility.Collapsed;
                            ConnectButton.Visibility = Visibility.Visible;
                            return;
                        case 3:
                            NetworkLicenseIDPanel.Visibility = Visibility.Visible;
                            NetworkPasswordPanel.Visibility = Visibility.Visible;
                            NetworkEngineerPanel.Visibility = Visibility.Visible;
                            NetworkSharePanel.Visibility = Visibility.Visible;
                            ActivateButton.Visibility = Visibility.Visible;
                            ConnectButton.Visibility = Visibility.Collapsed;
                            return;
                        default:
                            return;
                    }
                case State.SetupTrial:
                    // A Registered trial gets the unlock page: the email becomes read-only and the
                    // unlock controls appear. Otherwise the page shows the registration form with
                    // the general trial information text.
                    if (Licensing.FreeTrialState.Registered == _licMgr.FreeTrialStatus())
                    {
                        EmailBox.IsReadOnly = true;
                        UnlockTrialPanel.Visibility = Visibility.Visible;
                        UnlockTrialButton.Visibility = Visibility.Visible;
                        FreeTrialInformationText.Text = FreeTrialEmail;
                    }
                    else
                    {
                        UnlockTrialPanel.Visibility = Visibility.Collapsed;
                        UnlockTrialButton.Visibility = Visibility.Hidden;
                        FreeTrialInformationText.Text = FreeTrialInfo;
                    }
                    FreeTrialPanel.Visibility = Visibility.Visible;
                    FreeTrialInformationText.Visibility = Visibility.Visible;
                    return;
                case State.NoNetworkSeats:
                    NoNetworkPanel.Visibility = Visibility.Visible;
                    ErrorText.Text = _licMgr.LastErrorMessage() ?? "No license seats are available. Try again later.";
                    ErrorText.Visibility = Visibility.Visible;
                    InformationText.Text = "You may purchase additional license-seats by contacting IXRARIX Sales (sales@vendor.example, 800.555.0199)";
                    InformationText.Visibility = Visibility.Visible;
                    return;
                case State.NetworkLicenseMissing:
                    NoNetworkPanel.Visibility = Visibility.Visible;
                    ErrorText.Text = _licMgr.LastErrorMessage() ?? "Unable to locate network license.";
                    ErrorText.Visibility = Visibility.Visible;
                    InformationText.Text = "Contact your license administrator to determine the location. You must enter the location (or activate) when you restart this program.";
                    InformationText.Visibility = Visibility.Visible;
                    return;
                default:
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            // After the browser opens, the window is moved so that its bottom-right corner meets
            // the bottom-right corner of the work area. For example, a 1920x1040 work area and a
            // 500x400 window give Left 1420 and Top 640.
            Licensing.Internet.LaunchBrowser(_licMgr.ProductNameAndVersion, $"https://shop.vendor.example/cart?p={_licMgr.GetPid()}");
            Rect rect = SystemParameters.WorkArea;
            base.Left = rect.Right - base.Width;
            base.Top = rect.Bottom - base.Height;
            e.Handled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Licensing.Internet.LaunchBrowser(_licMgr.ProductNameAndVersion, e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the license page; the combo's current index decides which fields
            // SelectPage shows.
            _state = State.ActivateLicense;
            SelectPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LicenseTypeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The handler returns early until the window is loaded, because the combo can raise
            // this event during InitializeComponent, before _licMgr and _state are set.
            if (!IsLoaded) return;
            SelectPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The chosen folder is passed through GetUNCPath before it is stored, because
            // AreAdvancedSettingsValid rejects any share text that contains a colon.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                ShareFolder.Text = Licensing.NativeMethods.GetUNCPath(folderBrowserDialog.SelectedPath);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivateHardLockButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;
            int licenseId;
            // Text that does not parse as an int, or any value below 60000000, is rejected.
            // "59999999" fails and "60000000" passes; the code sets no upper limit.
            if (!int.TryParse(LicenseIDText.Text, out licenseId) || licenseId < 60000000)
            {
                ErrorText.Text = "Please correct the license ID for this product. It is an 8-digit number, typically starting with a 6.";
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            // The password length must be from 3 to 20 characters, both ends included.
            if (PasswordText.Text.Length < 3 || PasswordText.Text.Length > 20)
            {
                ErrorText.Text = "Please enter a valid activation password.";
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            // The wait cursor is cleared on every exit path below before the method returns or
            // closes.
            Mouse.OverrideCursor = Cursors.Wait;
            // Only index 1 uses solo activation. Every other index takes the network path, which
            // checks the share folder, activates, and then hands off to the connect handler.
            if (1 == LicenseTypeCombo.SelectedIndex)
            {
                if (!_licMgr.ActivateSolo(licenseId, PasswordText.Text))
                {
                    Mouse.OverrideCursor = null;
                    ErrorText.Text = _licMgr.LastErrorMessage() ?? "Unable to read license. Change Windows regional settings to 'English'.";
                    ErrorText.Visibility = Visibility.Visible;
                    return;
                }
            }
            else
            {
                if (!AreAdvancedSettingsValid())
                {
                    Mouse.OverrideCursor = null;
                    return;
                }
                if (!_licMgr.ActivateNetwork(ShareFolder.Text, licenseId, PasswordText.Text))
                {
                    Mouse.OverrideCursor = null;
                    ErrorText.Text = _licMgr.LastErrorMessage() ?? "Unable to read license. Change Windows regional settings to 'English'.";
                    ErrorText.Visibility = Visibility.Visible;
                    return;
                }
                Mouse.OverrideCursor = null;
                // The connect handler checks the share folder again, requires an engineer name and
                // closes the window only if the network license succeeds. Otherwise the window
                // stays open with an error.
                LastConnectButton_Click(sender, e);
                return;
            }
            Mouse.OverrideCursor = null;
            // DialogResult is set to true before Close so that the caller of ShowDialog receives
            // true.
            DialogResult = new bool?(true);
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LastConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Connecting needs a writable UNC share and a non-blank engineer name; each failure
            // leaves an error visible and the window open.
            if (!AreAdvancedSettingsValid())
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(EngineerName.Text))
            {
                ErrorText.Text = "Please enter an engineer's name to use in reports.";
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            if (_licMgr.TryLicenseViaNetwork(ShareFolder.Text, EngineerName.Text))
            {
                DialogResult = new bool?(true);
                Close();
                return;
            }
            ErrorText.Text = _licMgr.LastErrorMessage() ?? "Unable to connect to network share folder.";
            ErrorText.Visibility = Visibility.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // Only tells the license manager to disconnect; the page and window are left as they
            // are.
            _licMgr.Disconnect();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AreAdvancedSettingsValid()
        {
            ErrorText.Visibility = Visibility.Collapsed;
            // Any colon is rejected, so drive-letter paths such as "Z:\share" fail here even if
            // the folder is writable.
            if (ShareFolder.Text.Contains(":"))
            {
                ErrorText.Text = "Please enter a path to a network folder, starting with \\\\.";
                ErrorText.Visibility = Visibility.Visible;
                return false;
            }
            if (!IsShareFolderWritable(ShareFolder.Text))
            {
                ErrorText.Text = "Please enter a network folder where you have read and write privileges.";
                ErrorText.Visibility = Visibility.Visible;
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsShareFolderWritable(string networkDir)
        {
            // Writability is checked by opening or creating OK2Delete.txt in the folder and then
            // deleting it. Any exception, such as a missing folder or denied access, yields false.
            // An existing file with that name is opened and deleted too.
            bool result = false;
            try
            {
                string path = System.IO.Path.Combine(networkDir, "OK2Delete.txt");
                System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                if (fileStream.CanWrite)
                {
                    fileStream.Close();
                    System.IO.File.Delete(path);
                    result = true;
                }
            }
            catch { }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupTrialButton_Click(object sender, RoutedEventArgs e)
        {
            // An already unlocked trial needs no further pages, so the window closes with true.
            // Otherwise the trial setup page opens.
            if (Licensing.FreeTrialState.Unlocked == _licMgr.FreeTrialStatus())
            {
                DialogResult = new bool?(true);
                Close();
                return;
            }
            _state = State.SetupTrial;
            SelectPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is lowercased first. The MailAddress constructor throws on a
                // malformed address, and the catch below reports that; the catch also handles
                // exceptions from RegisterTrial or the later page calls.
                string text = EmailBox.Text.ToLower();
                MailAddress mailAddress = new MailAddress(text);
                string message = "Please verify: " + text + "\r\n\r\nIs this accurately spelled?";
                // No is the default button, so pressing Enter without checking the address cancels
                // the registration.
                if (MessageBoxResult.No == MessageBox.Show(message, _licMgr.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    return;
                }
                _licMgr.RegisterTrial(text);
                // ChooseDialog(false) moves a now Registered trial to SetupTrial, so SelectPage
                // shows the unlock-code panel.
                ChooseDialog(false);
                SelectPage();
            }
            catch
            {
                ErrorText.Text = "Please enter a valid email address to use for registration.";
                ErrorText.Visibility = Visibility.Visible;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            string text = UnlockCode.Text.Trim();
            // Only a trimmed code of exactly 9 characters reaches UnlockTrial. Success is judged
            // by reading the trial status again afterwards, not by any return value.
            if (9 == text.Length)
            {
                _licMgr.UnlockTrial(text);
                if (Licensing.FreeTrialState.Unlocked == _licMgr.FreeTrialStatus())
                {
                    DialogResult = new bool?(true);
                    Close();
                    return;
                }
            }
            ErrorText.Text = "Please type or paste the unlock code you received via email. This code is case-sensitive.";
            ErrorText.Visibility = Visibility.Visible;
            // The counter starts at 1, so the first failure makes it 2, the second 3 and the third
            // 4. The check below is then true, and the trial is removed and the process exits with
            // code -1.
            _accessFailures++;
            if (_accessFailures > 3)
            {
                _licMgr.RemoveFreeTrial();
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Set by ChooseDialog and by the button handlers; read only by SelectPage.
        /// </summary>
        private State _state;

        private LicenseManager _licMgr;

        /// <summary>
        /// Counts failed unlock attempts, starting at 1, so the third failure passes the limit in
        /// UnlockButton_Click.
        /// </summary>
        private int _accessFailures = 1;

        /// <summary>
        /// Shown on the SetupTrial page before the email is registered; FreeTrialEmail below
        /// replaces it once the trial is Registered.
        /// </summary>
        private readonly string FreeTrialInfo = "Free trials are fully functional. No sales-person will call. " +
            "IXRARIX has a strict privacy policy: information will not be shared. Get yourself removed from our list at any time.";
        private readonly string FreeTrialEmail = "Check your email for the unlock code. If registration failed, " +
            "contact IXRARIX sales (sales@vendor.example) with full contact information. Ask to get registered for a free trial.";
    }
}
