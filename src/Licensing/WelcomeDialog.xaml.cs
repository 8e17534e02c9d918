/*
 * Lets the user choose how to license the product: buy it, activate a single-user or network
 * license, connect to a network license share, or start, unlock or continue a free trial; it also
 * reports when network seats run out or the network license cannot be found. The constructor fills
 * the fields from the LicenseManager and calls SetCurrentState to pick a State, while OnLoaded and
 * the button handlers call DisplayForState to show the panels for that State. All licensing work
 * is passed to the LicenseManager, and a successful path ends with DialogResult set to true and
 * the window closed. Failures are written to ErrorText, using the manager's LastErrorMessage when
 * it has one and a fixed fallback text otherwise. A third failed trial-unlock attempt removes the
 * free trial and ends the whole process with exit code -1.
 */
using System;
using System.CodeDom.Compiler;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using IXRARIX.Licensing;
using IXRARIX.Link;
using System.IO;

namespace IXRARIX.Licensing
{
    /// <summary>
    /// Main dialog for selecting license or free-trial, also 'no free seats' message handled here.
    /// </summary>
    internal partial class WelcomeDialog : Window
    {
        /// <summary>
        /// Defines what sort of content should be show in this dialog.
        /// </summary>
        private enum State { NewInstall = 0, ContinueTrial, SetupTrial, ExpiredTrial, ActivateLicense, NoNetworkSeats, NetworkLicenseMissing };

        /// <summary>
        /// Limits the # times user gets free-trial unlock codes.
        /// </summary>
        private int mUnlockAttempts = 1;
        /// <summary>
        /// Chooses which panels DisplayForState shows; SetCurrentState sets it from the manager,
        /// and the license and free-trial click handlers change it.
        /// </summary>
        private State mState;
        /// <summary>
        /// Licensing back end passed to the constructor; every status query, activation and trial
        /// step in this dialog goes through it.
        /// </summary>
        private LicenseManager mManager;
        /// <summary>
        /// Shown in FreeTrialInformationText during SetupTrial: the first text before an email is
        /// registered, the second once the trial is registered and waiting for an unlock code.
        /// </summary>
        private readonly string mFreeTrialInfo = @"Free trials are fully functional. No sales-person will call. IXRARIX has a strict privacy policy: information will not be shared. Get yourself removed from our list at any time.";
        private readonly string mFreeTrialEmail = @"Check your email for the unlock code. If registration failed, contact IXRARIX sales (sales@softwarevendor.example) with full contact information. Ask to get registered for a free trial.";

        /// <summary>
        /// Ctor
        /// </summary>
        internal WelcomeDialog(LicenseManager manager)
        {
            // Must come first, because the named controls used below are created here from the
            // XAML.
            this.InitializeComponent();
            Window mainWindow = null;
            if (null != Application.Current)
                mainWindow = Application.Current.MainWindow;
            // Centers the dialog on the application's main window when there is one and it is not
            // this dialog itself.
            if (null != mainWindow && mainWindow != this)
            {
                this.Owner = mainWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                // With no usable owner, Topmost keeps the dialog from opening behind other
                // windows.
                this.Topmost = true;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            mManager = manager;
            this.PurchaseButton.Content = string.Format("Buy {0}", mManager.ProductName);
            this.Title = string.Format("Welcome to {0}", mManager.ProductName);
            this.ProductName.Content = mManager.ProductNameAndVersion;
            // A null email from the manager becomes an empty box.
            this.EmailBox.Text = mManager.GetEmail() ?? "";
            this.ShareFolder.Text = mManager.NetworkShareFolder();
            this.ShareFolderName.Content = mManager.NetworkShareFolder();
            // An empty folder or the value "xx" counts as no configured share: the text box is
            // filled with the manager's default share path and the label becomes a hint to check
            // the network. Any other value goes into both controls unchanged.
            if ("xx" == mManager.NetworkShareFolder() || string.IsNullOrEmpty(mManager.NetworkShareFolder()))
            {
                this.ShareFolder.Text = mManager.GetDefaultShareDirPath();
                this.ShareFolderName.Content = "Unable to connect? Check network and restart.";
            }
            else
            {
                this.ShareFolder.Text = mManager.NetworkShareFolder();
                this.ShareFolderName.Content = mManager.NetworkShareFolder();
            }

            // Only mState is decided here; DisplayForState runs later, from OnLoaded.
            SetCurrentState();
        }

        /// <summary>
        /// Put up initial content as soon as possible.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Clears any application-wide cursor override so the dialog shows the normal pointer.
            Mouse.OverrideCursor = null;
            DisplayForState();
        }

        /// <summary>
        /// Set up based on most recent problem from LicenseManager.
        /// </summary>
        private void SetCurrentState()
        {
            // Network problems take priority over the free trial. Out-of-seats and missing-license
            // results get their own states, HaveResult closes the dialog, and NoLicense or any
            // other status falls through to the trial check.
            switch (mManager.GetSoloStatus())
            {
                case SoloStatus.OutOfNetworkSeats:
                    mState = State.NoNetworkSeats;
                    break;
                case SoloStatus.NetworkLicenseMissing:
                    mState = State.NetworkLicenseMissing;
                    break;
                case SoloStatus.HaveResult:
                    {
                        // A license result already exists, so the dialog closes and mState keeps
                        // its previous value.
                        Close();
                        break;
                    }
                case SoloStatus.NoLicense:
                default:
                    // Each comparison queries FreeTrialStatus again. Any status other than
                    // NotStarted, Registered or Unlocked, Disabled included, ends up as
                    // ExpiredTrial.
                    if (FreeTrialState.NotStarted == mManager.FreeTrialStatus())
                        mState = State.NewInstall;
                    else if (FreeTrialState.Registered == mManager.FreeTrialStatus())
                        mState = State.SetupTrial;
                    else if (FreeTrialState.Unlocked == mManager.FreeTrialStatus())
                        mState = State.ContinueTrial;
                    else
                        mState = State.ExpiredTrial;
                    break;
            }
        }
        /// <summary>
        /// Hide/show buttons w.r.t. current state
        /// </summary>
        private void DisplayForState()
        {
            //Hide everything that's not presently visible
            ButtonPanel.Visibility = System.Windows.Visibility.Collapsed;
            // Everything that depends on the state starts collapsed, so each case below only has
            // to make its own controls visible.
            LicensePanel.Visibility = System.Windows.Visibility.Collapsed;
            FreeTrialPanel.Visibility = System.Windows.Visibility.Collapsed;

            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
            InformationText.Visibility = System.Windows.Visibility.Collapsed;
            FreeTrialInformationText.Visibility = System.Windows.Visibility.Collapsed;

            //No progress
            FreeTrialProgress.Visibility = System.Windows.Visibility.Collapsed;

            switch (mState)
            {
                case State.ActivateLicense:
                    {
                        LicensePanel.Visibility = System.Windows.Visibility.Visible;
                        InformationText.Visibility = System.Windows.Visibility.Visible;

                        // Combo order is 0 single-user, 1 activate, 2 connect, 3 reactivate. Rows
                        // use Hidden rather than Collapsed, which keeps their layout space
                        // reserved while they are invisible.
                        switch (LicenseTypeCombo.SelectedIndex)
                        {
                            // Single-user shows the license panel and information text, but
                            // neither the Activate nor the Connect button.
                            case 0://Single-user selected
                                   //Config for single-user
                                NetworkLicenseIDPanel.Visibility = System.Windows.Visibility.Hidden;
                                NetworkPasswordPanel.Visibility = System.Windows.Visibility.Hidden;
                                NetworkEngineerPanel.Visibility = System.Windows.Visibility.Hidden;
                                NetworkSharePanel.Visibility = System.Windows.Visibility.Hidden;

                                ActivateButton.Visibility = System.Windows.Visibility.Collapsed;
                                ConnectButton.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            case 1://Activate selected
                                   //Config for Activation
                                NetworkLicenseIDPanel.Visibility = System.Windows.Visibility.Visible;
                                NetworkPasswordPanel.Visibility = System.Windows.Visibility.Visible;
                                NetworkEngineerPanel.Visibility = System.Windows.Visibility.Hidden;
                                NetworkSharePanel.Visibility = System.Windows.Visibility.Hidden;

                                ActivateButton.Visibility = System.Windows.Visibility.Visible;
                                ConnectButton.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                            case 2://Connect selected
                                   //Config for Connecting
                                NetworkLicenseIDPanel.Visibility = System.Windows.Visibility.Hidden;
                                NetworkPasswordPanel.Visibility = System.Windows.Visibility.Hidden;
                                NetworkEngineerPanel.Visibility = System.Windows.Visibility.Visible;
                                NetworkSharePanel.Visibility = System.Windows.Visibility.Visible;

                                ActivateButton.Visibility = System.Windows.Visibility.Collapsed;
                                ConnectButton.Visibility = System.Windows.Visibility.Visible;
                                break;
                            // Reactivate shows all four rows and uses the Activate button;
                            // OnActivateLicense sends every index other than 1 down the network
                            // path.
                            case 3://Reactivate selected
                                   //Config for Reactivating
                                NetworkLicenseIDPanel.Visibility = System.Windows.Visibility.Visible;
                                NetworkPasswordPanel.Visibility = System.Windows.Visibility.Visible;
                                NetworkEngineerPanel.Visibility = System.Windows.Visibility.Visible;
                                NetworkSharePanel.Visibility = System.Windows.Visibility.Visible;

                                ActivateButton.Visibility = System.Windows.Visibility.Visible;
                                ConnectButton.Visibility = System.Windows.Visibility.Collapsed;
                                break;
                        }
                        break;
                    }
                case State.ContinueTrial:
                    {
                        //Adapt it with %remaining progress bar (Value), and how much remains (tooltip)
                        FreeTrialText.Text = "Continue Free Trial";
                        // F0 rounds to a whole number, so 37.6 shows as "38% percent of trial-days
                        // remaining."
                        FreeTrialButton.ToolTip = string.Format("{0:F0}% percent of trial-days remaining.", mManager.GetTrialPercentRemaining());
                        FreeTrialButton.Background = new SolidColorBrush(Colors.LightGreen);

                        FreeTrialProgress.Value = mManager.GetTrialPercentRemaining();
                        FreeTrialProgress.Visibility = System.Windows.Visibility.Visible;
                        // Strictly below 20 turns the bar red and the button orange: 19.9 changes
                        // colour, 20 stays light green.
                        if (mManager.GetTrialPercentRemaining() < 20)
                        {
                            FreeTrialProgress.Foreground = new SolidColorBrush(Colors.Red);
                            FreeTrialButton.Background = new SolidColorBrush(Colors.Orange);
                        }
                        ButtonPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                case State.ExpiredTrial:
                    {
                        FreeTrialText.Foreground = new SolidColorBrush(Colors.IndianRed);
                        FreeTrialButton.IsEnabled = false;

                        // Disabled also lands in ExpiredTrial, but here it gets its own heading
                        // and the manager's WhyState explanation. Either way the trial button is
                        // disabled.
                        if (FreeTrialState.Disabled == mManager.FreeTrialStatus())
                        {
                            FreeTrialText.Text = "Free Trial is Disabled";
                            ErrorText.Text = mManager.WhyState;
                            ErrorText.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                            FreeTrialText.Text = "Free Trial is Expired";
                        ButtonPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                case State.NewInstall:
                    {
                        ButtonPanel.Visibility = System.Windows.Visibility.Visible;
                        // A product key exists even though no trial has started and no license was
                        // found, so the manager's last error, or an upgrade hint, is shown
                        // alongside the sales contact text.
                        if (mManager.HaveProductKey())
                        {
                            ErrorText.Text = mManager.LastErrorMessage() ?? "Need to upgrade the license";
                            ErrorText.Visibility = System.Windows.Visibility.Visible;
                            InformationText.Text = "You may wish to contact IXRARIX Sales (sales@softwarevendor.example, 800.555.0100).";
                            InformationText.Visibility = System.Windows.Visibility.Visible;
                        }
                        break;
                    }
                // Both network states leave ButtonPanel collapsed and show only NoNetworkPanel
                // with an explanation, so no license or trial path is offered from here.
                case State.NoNetworkSeats:
                    NoNetworkPanel.Visibility = System.Windows.Visibility.Visible;
                    ErrorText.Text = mManager.LastErrorMessage() ?? "No license seats are available. Try again later.";
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    InformationText.Text = "You may purchase additional license-seats by contacting IXRARIX Sales (sales@softwarevendor.example, 800.555.0100)";
                    InformationText.Visibility = System.Windows.Visibility.Visible;
                    break;
                case State.NetworkLicenseMissing:
                    NoNetworkPanel.Visibility = System.Windows.Visibility.Visible;
                    ErrorText.Text = mManager.LastErrorMessage() ?? "Unable to locate network license.";
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    InformationText.Text = "Contact your license administrator to determine the location. You must enter the location (or activate) when you restart this program.";
                    InformationText.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Two phases share this state. Once the email is registered, it is locked and the
                // unlock-code controls appear; before that, only the registration information is
                // shown.
                case State.SetupTrial:
                    //Check-state of trial
                    if (FreeTrialState.Registered == mManager.FreeTrialStatus())
                    {
                        EmailBox.IsReadOnly = true;
                        UnlockTrialPanel.Visibility = System.Windows.Visibility.Visible;
                        UnlockTrialButton.Visibility = System.Windows.Visibility.Visible;
                        FreeTrialInformationText.Text = mFreeTrialEmail;
                    }
                    else
                    {
                        UnlockTrialPanel.Visibility = System.Windows.Visibility.Collapsed;
                        UnlockTrialButton.Visibility = System.Windows.Visibility.Hidden;
                        FreeTrialInformationText.Text = mFreeTrialInfo;
                    }
                    FreeTrialPanel.Visibility = System.Windows.Visibility.Visible;
                    FreeTrialInformationText.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Use current IXRARIXProduct ID to route user to website, doesn't work for Quick-products but will if we 
        /// migrate them all to SoftwareKey ecommerce solo (which we should).
        /// </summary>
        private void OnPurchaseClick(object sender, RoutedEventArgs e)
        {
            // Opens the online store page for this product, using the manager's product ID in the
            // query string. Handled stops the click from routing any further.
            Internet.LaunchBrowser(mManager.ProductNameAndVersion, string.Format("https://secure.softwarekey.com/solo/products/Product.aspx?ProductID={0}", mManager.GetPid()));
            e.Handled = true;
        }

        /// <summary>
        /// Open up browser to IXRARIX web site.
        /// This can be done with an attribute but none of them play nicely with VS Designer.
        /// </summary>
        private void OnGoToIXRARIXWeb(object sender, RequestNavigateEventArgs e)
        {
            // Opens whatever URI the clicked hyperlink carries, instead of letting WPF navigate.
            Internet.LaunchBrowser(mManager.ProductNameAndVersion, e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Show appropriate panels etc w.r.t. choosing to license an existing product/seat.
        /// </summary>
        private void OnLicenseClick(object sender, RoutedEventArgs e)
        {
            // Switches to the license panels; the combo's current selection decides which rows
            // appear.
            mState = State.ActivateLicense;
            DisplayForState();
        }

        /// <summary>
        /// Re-combo license controls for current license type.
        /// </summary>
        private void OnChangeLicenseType(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent applies the XAML's initial
            // selection, before the manager and state are set, so updates wait until the window
            // has loaded.
            if (IsLoaded)
                DisplayForState();
        }

        /// <summary>
        /// Launch share-folder browser.
        /// </summary>
        private void OnNetworkBrowse(object sender, RoutedEventArgs e)
        {
            // The chosen folder is passed through NativeMethods.GetUNCPath before it is stored.
            // ValidateShareFolder rejects any text containing a colon, so a drive-letter path left
            // as it is would fail.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (System.Windows.Forms.DialogResult.OK == result)
                ShareFolder.Text = NativeMethods.GetUNCPath(dialog.SelectedPath);
        }

        private void OnActivateLicense(object sender, RoutedEventArgs e)
        {
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;

            //Check ID
            int licenseId = -1;
            // The text must parse as an int of at least 60000000. "59999999" and "abc" are
            // rejected, while "61234567" passes.
            if (!int.TryParse(this.LicenseIDText.Text, out licenseId) || licenseId < 60000000)
            {
                ErrorText.Text = "Please correct the license ID for this product. It is an 8-digit number, typically starting with a 6.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            //Check password
            if (this.PasswordText.Text.Length < 3 || this.PasswordText.Text.Length > 20)
            {
                // Only passwords of 3 to 20 characters, inclusive, get past this check; 2 or 21
                // characters stop here.
                ErrorText.Text = "Please enter a valid activation password.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            //Tidy up the screen and try to log-in.
            Mouse.OverrideCursor = Cursors.Wait;
            // Index 1 activates a single-user license. Any other index, in practice reactivate,
            // activates the network license on the share folder and then connects to it.
            if (1 == this.LicenseTypeCombo.SelectedIndex)
            {
                // On failure the wait cursor is cleared and the dialog stays open for another try.
                if (!mManager.ActivateSolo(licenseId, PasswordText.Text))
                {
                    Mouse.OverrideCursor = null;
                    ErrorText.Text = mManager.LastErrorMessage() ?? "Unable to read license. Change Windows regional settings to 'English'.";
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
            }

            else
            {
                // The share must pass the colon and write tests before the manager is asked to
                // activate there.
                if (!ValidateShareFolder())
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                if (!mManager.ActivateNetwork(ShareFolder.Text, licenseId, PasswordText.Text))
                {
                    Mouse.OverrideCursor = null;
                    ErrorText.Text = mManager.LastErrorMessage() ?? "Unable to read license. Change Windows regional settings to 'English'.";
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
                //It worked, so we can do same as 'Connect'
                Mouse.OverrideCursor = null;
                // Connecting checks the share again, also requires an engineer name, and is what
                // closes the dialog on success. If it fails, its error stays on screen and the
                // dialog remains open.
                OnConnectLicense(sender, e);
                return;
            }
            Mouse.OverrideCursor = null;
            // Only the single-user path reaches this point, after ActivateSolo succeeded.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Sets up SoloLicenceManager for floating license use.
        /// </summary>
        private void OnConnectLicense(object sender, RoutedEventArgs e)
        {
            // ValidateShareFolder writes its own error text, so a failure just returns.
            if (!ValidateShareFolder())
                return;

            // The engineer name is required for network use; blank or whitespace-only names are
            // refused.
            if (string.IsNullOrWhiteSpace(EngineerName.Text))
            {
                ErrorText.Text = "Please enter an engineer's name to use in reports.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            // The manager either licenses this seat from the share, which closes the dialog with
            // success, or reports why it failed.
            if (mManager.TryLicenseViaNetwork(ShareFolder.Text, EngineerName.Text))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                ErrorText.Text = mManager.LastErrorMessage() ?? "Unable to connect to network share folder.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OnDisconnectLicense(object sender, RoutedEventArgs e)
        {
            // Only the manager is told to disconnect; the dialog stays open in its current state.
            mManager.Disconnect();
        }

        /// <summary>
        /// Writes a comment to screen and returns 'false' if not OK.
        /// </summary>
        private bool ValidateShareFolder()
        {
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
            // Any colon fails, so "C:\Licenses" is rejected while "\\server\share" passes to the
            // write test.
            if (ShareFolder.Text.Contains(":"))
            {
                ErrorText.Text = @"Please enter a path to a network folder, starting with \\.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
            // The folder must allow creating and deleting a file, not just reading.
            if (!TestWriteShareFolder(ShareFolder.Text))
            {
                ErrorText.Text = "Please enter a network folder where you have read and write privileges.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sees if we can at least write a file in the location provided by network path
        /// Returns TRUE if ok.
        /// </summary>
        private bool TestWriteShareFolder(string location)
        {
            bool writeOk = false;
            try
            {
                // Probe file used only to test access.
                string testFile = Path.Combine(location, "OK2Delete.txt");
                // OpenOrCreate also opens an existing file with this name, which is then deleted
                // as well.
                FileStream fs = File.Open(testFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                if (fs.CanWrite)
                {
                    fs.Close();
                    File.Delete(testFile);
                    writeOk = true;
                }
            }
            catch
            {
            }
            // Any exception, such as a bad path, a missing share or denied access, leaves writeOk
            // false.
            return writeOk;
        }

        /// <summary>
        /// Use current state to decide what to do with clicking continue \ setup trial buttons.
        /// </summary>
        private void OnFreeTrialClick(object sender, RoutedEventArgs e)
        {
            // An unlocked trial means the button reads Continue Free Trial, so the dialog closes
            // with success.
            if (FreeTrialState.Unlocked == mManager.FreeTrialStatus())
            {
                DialogResult = true;
                Close();
            }
            else
            {
                // Any other status, such as a trial not yet started, moves to the registration
                // panels.
                mState = State.SetupTrial;
                DisplayForState();
            }
        }

        /// <summary>
        /// Registers email-address internally and then displays more info if that worked, otherwise shows error text.
        /// </summary>
        private void OnRegisterTrial(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is lowercased before use. The MailAddress constructor throws on
                // malformed text, which the catch below turns into the email error.
                string email = EmailBox.Text.ToLower();
                MailAddress address = new MailAddress(email);
                string finalCheck = string.Format("Please verify: {0}\r\n\r\nIs this accurately spelled?", email);
                // No is the default button, so pressing Enter at once cancels instead of
                // registering a mistyped address.
                if (MessageBoxResult.No == MessageBox.Show(finalCheck, mManager.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    return;
                }
                // After registering, the state is re-read from the manager; a Registered trial
                // brings up the unlock-code panel.
                mManager.RegisterTrial(email);
                SetCurrentState();
                DisplayForState();
            }
            catch
            {
                // Any exception in the block, including one thrown by RegisterTrial, shows this
                // email message.
                ErrorText.Text = "Please enter a valid email address to use for registration.";
                ErrorText.Visibility = System.Windows.Visibility.Visible;
                return;
            }
        }

        /// <summary>
        /// Checks to see if unlock code is correct, allows 3 tries.
        /// </summary>
        private void OnUnlockTrial(object sender, RoutedEventArgs e)
        {
            string unlockAttempt = UnlockCode.Text.Trim();
            // Only a trimmed code of exactly 9 characters is sent to the manager. Any other length
            // counts as a failed attempt without being checked.
            if (9 == unlockAttempt.Length)
            {
                mManager.UnlockTrial(unlockAttempt);
                // Success is judged by the trial status afterwards, not by a return value.
                if (FreeTrialState.Unlocked == mManager.FreeTrialStatus())
                {
                    DialogResult = true;
                    Close();
                    return;
                }
            }

            ErrorText.Text = "Please type or paste the unlock code you received via email. This code is case-sensitive.";
            ErrorText.Visibility = Visibility.Visible;
            // The counter starts at 1, so failures raise it to 2, 3 and then 4. The third failure
            // passes the limit of 3 and ends the process.
            mUnlockAttempts++;
            if (mUnlockAttempts > 3)
            {
                // The free trial is removed before Environment.Exit(-1) shuts down the dialog and
                // the application behind it.
                mManager.RemoveFreeTrial();
                //Exit and close down any app behind this dialog.
                System.Environment.Exit(-1);
                return;
            }
        }
    }
}
