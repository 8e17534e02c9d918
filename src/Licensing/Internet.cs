using System.Diagnostics;
using System.IO;
using System.Windows;

namespace IXRARIX.Licensing
{
   internal static class Internet
   {
      internal static string DownloadString(string url)
      {
         string text = null;
         if (!string.IsNullOrWhiteSpace(url))
         {
            try
            {
               System.Net.WebClient client = new System.Net.WebClient();
               Stream stream = client.OpenRead(url);
               StreamReader reader = new StreamReader(stream);
               text = reader.ReadToEnd();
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
            MessageBox.Show("Unable to launch your browser, please visit www.vendor.example!", caption, MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }
   }
}
