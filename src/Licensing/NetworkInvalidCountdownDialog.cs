/*
 * Shows a countdown after a network license is lost and ends the process if the license cannot be
 * verified again in time. A one-second timer counts down from 180, tries verification through the
 * manager every 10 seconds, and calls exit with code -1 once the count reaches zero. After a
 * successful check, the timer is replaced by a two-second one that closes the window. Closing is
 * refused while a timer runs, and closing without a recorded reconnect also exits the process.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IXRARIX.Licensing
{
   internal partial class NetworkInvalidCountdownDialog : Window
   {
      /// <summary>
      /// Set only after a successful verification; OnClosed reads it to decide whether the process
      /// survives.
      /// </summary>
      private bool mReconnected= false;

      private DispatcherTimer mTimer;
      private int mSecondsRemaining;
      private const int LimitSeconds= 180;
      private const int ReconnectSeconds= 10;
      private const int WarnAtSeconds= 20;

      internal NetworkInvalidCountdownDialog(string productName, SoloManager manager)
      {
         // The way this dialog works is it runs a 1s timer for 180 seconds, 
         // If reconnects don't work during that time, just shut down the app
         InitializeComponent();

         Title= productName;
         Message.Text= string.Format("Your network license was lost, please save your work.  {0} will either reconnect or close in:",productName);
         mSecondsRemaining= LimitSeconds;

         TimeSpan ts= new TimeSpan(0,0,1); 
         mTimer= new DispatcherTimer(ts,DispatcherPriority.Normal,(object sender,EventArgs e) =>
         {
            // The count is shown before it is decremented, so the first tick, one second after
            // start, shows 180. The tick that finds zero exits before any retry.
            Counter.Content= String.Format("{0:D3}",mSecondsRemaining);

            if (0 >= mSecondsRemaining)
            {
               mTimer.Stop();
               System.Environment.Exit(-1);
            }
            else if (WarnAtSeconds == mSecondsRemaining)
            {
               Counter.Foreground= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed);
            }
            
            // Just reconnect ever few seconds... check if we worked.
            if (0 == (mSecondsRemaining % ReconnectSeconds))
            {
               if (manager.TryNetworkVerification())
               {
                  mTimer.Stop();
                  mReconnected= true;

                  Message.Text= "Reconnected OK!";
                  Counter.Content= "Good";
                  Counter.Foreground= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.ForestGreen);

                  // Close shortly after the msg.
                  TimeSpan wait= new TimeSpan(0,0,2); // Two seconds.
                  // Replaces the countdown timer after it has been stopped. That tick still
                  // decrements the count, but the stopped timer never reads it again.
                  mTimer= new DispatcherTimer(wait,DispatcherPriority.Normal,(object k, EventArgs l) =>
                  { mTimer.Stop(); Close(); },Application.Current.Dispatcher);
                  mTimer.Start();
               }
            }
            
            mSecondsRemaining--;

         },Application.Current.Dispatcher);

         mTimer.Start();
      }

      protected override void OnClosing(CancelEventArgs e)
      {
         // Blocks every close attempt, including one by the user, while the countdown or the
         // two-second timer is running.
         if (mTimer.IsEnabled)
         {
            e.Cancel= true;
         }
      }
      private void OnClosed(object sender, EventArgs e)
      {
         if (!mReconnected) // If we're closing without having reconnected, shutdown apps..
         {
            System.Environment.Exit(-1);
         }
      }
      private void OnLoaded(object sender,RoutedEventArgs e)
      {
         // Attempt to show this in the bottom right corner.
         Rect workArea= SystemParameters.WorkArea;

         // Puts the window's right and bottom edges on the work area's edges, using the window's
         // set Width and Height.
         Left= workArea.Right - this.Width;
         Top= workArea.Bottom - this.Height;
      }
   }
}
