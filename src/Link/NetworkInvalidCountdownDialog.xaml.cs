/*
 * Counts down after the network licence is lost, retrying verification and ending the process if
 * no retry succeeds. One DispatcherTimer ticks each second on the application dispatcher, updating
 * the counter and calling SoloManager.TryNetworkVerification every tenth second; on success it is
 * replaced by a two-second timer that closes the window. OnClosing refuses to close while a timer
 * runs, and Window_Closed exits the process unless the reconnected flag was set, so the window
 * ends only in a reconnect or an exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using IXRARIX.Licensing;

namespace IXRARIX.Link
{
    /// <summary>
    /// Interaction logic for NetworkInvalidCountdownDialog.xaml
    /// </summary>
    internal partial class NetworkInvalidCountdownDialog : Window
    {
        /// <summary>
        /// Decremented at the end of each tick, so the first tick shows 180 and the count reaches 0
        /// on the 181st tick.
        /// </summary>
        int mSecondsUntilExit = 180;
        DispatcherTimer mTimer = null;
        bool mReconnected = false;
        internal NetworkInvalidCountdownDialog(string productName, SoloManager manager) : base()
        {
            mReconnected = false;
            InitializeComponent();
            Title = productName;
            Message.Text = "Your network license was lost, please save your work.  " + productName + " will either reconnect or close in:";
            mSecondsUntilExit = 180;

            //  Set a timer that will shutdown the application in 180 seconds
            TimeSpan interval = new System.TimeSpan(0, 0, 1);
            mTimer = new System.Windows.Threading.DispatcherTimer(interval, DispatcherPriority.Normal, delegate
            {
                // D3 pads to three digits, e.g. 7 shows as "007"; the value is shown before the
                // checks, so the last tick displays "000" and then exits.
                Counter.Content = String.Format("{0:D3}", mSecondsUntilExit);
                if (mSecondsUntilExit <= 0)
                {
                    mTimer.Stop();
                    System.Environment.Exit(-1);
                }
                else if (mSecondsUntilExit == 20)
                {
                    Counter.Foreground = new SolidColorBrush(Colors.DarkRed);
                }

                //  Keep trying to reconnect - once every 10 seconds
                if (0 == (mSecondsUntilExit % 10))
                {
                    bool ok = manager.TryNetworkVerification();
                    if (ok)
                    {
                        //  Success
                        mTimer.Stop();
                        mReconnected = true;
                        Message.Text = "Reconnected OK!";
                        Counter.Content = "Good";
                        Counter.Foreground = new SolidColorBrush(Colors.ForestGreen);
                        TimeSpan restart = new TimeSpan(0, 0, 2);
                        // The stopped timer's field is replaced, so OnClosing checks this new
                        // timer; its tick stops it before Close, leaving IsEnabled false so the
                        // close is allowed.
                        mTimer = new DispatcherTimer(restart, DispatcherPriority.Normal, delegate
                        {
                            mTimer.Stop();
                            Close();
                        }, Application.Current.Dispatcher);
                        mTimer.Start();
                    }
                }
                mSecondsUntilExit--;
            }, Application.Current.Dispatcher);
            mTimer.Start();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Blocks every close, including the title-bar button, while a timer is running.
            if (mTimer.IsEnabled)
                e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing without a reconnect ends the process with exit code -1.
            if (!mReconnected)
            {
                System.Environment.Exit(-1);
            }
            //  Only choices are reconnect or exit
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  Position away in the lower right corner
            Rect rc = System.Windows.SystemParameters.WorkArea;
            // Aligns the window's bottom-right corner with the work area's, which excludes the
            // taskbar.
            this.Left = rc.Right - this.Width;
            this.Top = rc.Bottom - this.Height;
        }
    }
}
