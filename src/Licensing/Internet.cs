/*
 * Small network and browser helpers that fail quietly: a text download that yields null instead of
 * throwing, and a browser launch that falls back to a warning box.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace IXRARIX.Licensing
{
   internal static class Internet
   {
      internal static string DownloadString(string url)
      {
         // Returns null for a blank URL and for any failure to connect or read, so callers need
         // only a null check.
         string text = null;
         if (!string.IsNullOrWhiteSpace(url))
         {
            try
            {
               using (System.Net.WebClient client = new System.Net.WebClient())
               using (StreamReader reader = new StreamReader(client.OpenRead(url)))
               {
                  text = reader.ReadToEnd();
               }
            }
            catch { }
         }

         return text;
      }

      internal static void LaunchBrowser(string caption, string url)
      {
         try
         {
            Process.Start(new ProcessStartInfo(url));
         }
         catch
         {
            // Any failure to start the URL is shown to the user under the given caption instead of
            // being thrown.
            MessageBox.Show("Unable to launch your browser, please visit www.vendor.example!", caption, MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }
   }
}
