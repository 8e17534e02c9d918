/*
 * Checks a text list downloaded from the vendor site for a newer build of the running product and
 * offers to start the updater. CheckForUpdates reads a per-user suppress flag from the registry,
 * parses the current version, downloads the list and compares each matching line, calling
 * RunUpdater when the user agrees. Any exception along the way ends the check silently, including
 * download errors that DownloadText lets through.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows;
using System.IO;
using Microsoft.Win32;

namespace IXRARIX.Licensing
{
   internal static class UpdateManager
   {
      internal static void CheckForUpdates(string productName, string productCode, string currentVersion)
      {
         try
         {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IXRARIX\\Updates");
            string suppress = "";
            if (key != null)
            {
               suppress = (string)key.GetValue("SuppressCheck");
               key.Close();
            }
            // Any non-empty SuppressCheck value turns the check off, while a missing key or value
            // leaves it on.
            if (!string.IsNullOrEmpty(suppress)) return;

            int major, build;
            if (!TryParseVersion(currentVersion, out major, out build))
            {
               return;
            }

            string list = DownloadText("https://www.vendor.example/ftp/install/IXRARIXUpdater.txt");
            if  (String.IsNullOrWhiteSpace(list))
            {
               return;
            }

            string lineSeparator = "\r\n|\r|\n";
            string[] lines = Regex.Split(list, lineSeparator);
            
            foreach (var line in lines)
            {
               if (!(String.IsNullOrWhiteSpace(line)))
               {
                  string fieldSeparator = "\t";
                  // Each line holds a product code, a tab, then a version. Lines with fewer than
                  // two fields or with another code are ignored.
                  string[] fields = Regex.Split(line, fieldSeparator);
                  if (fields.Length >= 2 && productCode == fields[0])
                  {
                     int latestMajor, latestBuild;
                     if (!TryParseVersion(fields[1], out latestMajor, out latestBuild))
                     {
                        continue;
                     }

                     if (latestMajor == major && build < latestBuild)
                     {
                        string title = "IXRARIX " + productName;
                        string text = "Please update " + title +
                                    " to build number " + fields[1] +
                                    " at your convenience. Do you wish to run the 'IXRARIX Updater' now?";
                        if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Information))
                        {
                           RunUpdater();
                        }
                     }
                  }
               }
            }
         }
         catch
         {
         }
      }

      public static void RunUpdater()
      {
         string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
         string updaterPath = Path.Combine(programFiles, "IXRARIX\\IXRARIXUpdater.exe");
         // Starts the installed updater from Program Files when it exists; otherwise Explorer.exe
         // is given the downloads page to open.
         if (File.Exists(updaterPath))
         {
            Process updater = new Process();
            updater.StartInfo.FileName = updaterPath;
            updater.Start();
         }
         else
         {
            Process browser = new Process();
            browser.StartInfo.FileName = "Explorer.exe";
            browser.StartInfo.Arguments = "https://www.vendor.example/downloads";
            browser.Start();
         }
      }

      private static bool TryParseVersion(string text, out int major, out int build)
      {
         major = -1;
         build = -1;

         System.Version version;
         if (!System.Version.TryParse(text, out version))
         {
            return false;
         }
         major = version.Major;
         build = version.Build;
         
         // A version with fewer than three components, such as "12.0", has Build -1 and is
         // rejected, as is any unparsable text.
         if (major < 0 || build < 0)
         {
            return false;
         }

         return true;
      }

      private static string DownloadText(string url)
      {
         string text = null;
         if (!string.IsNullOrWhiteSpace(url))
         {
            // Unlike Internet.DownloadString, network errors are not caught here and propagate to
            // the caller.
            using (System.Net.WebClient client = new System.Net.WebClient())
            using (StreamReader reader = new StreamReader(client.OpenRead(url)))
            {
               text = reader.ReadToEnd();
            }
         }

         return text;
      }
   }
}
