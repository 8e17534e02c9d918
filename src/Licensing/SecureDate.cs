/*
 * Determines the current date once, without relying only on the system clock. It tries the newest
 * temp-file write time, then a date from a server, then DateTime.Today, and caches the result in a
 * thread-safe Lazy so every later read returns the same value.
 */
using System;
using System.Linq;
using System.IO;

namespace IXRARIX.Licensing
{
   internal class SecureDate
   {
      private static Lazy<DateTime> secureToday = new Lazy<DateTime>(DetermineToday, true);

      public static DateTime Today
      {
         get { return secureToday.Value; }
      }

      private static DateTime DetermineToday()
      {
         try
         {
            // An exception from either source falls back to the local clock.
            return DateFromTempFiles() ?? DateFromServer() ?? DateTime.Today;
         }
         catch
         {
            return DateTime.Today;
         }
      }

      private static DateTime? DateFromTempFiles()
      {
         var today = DateTime.Today.Date;
         var tempPath = Path.GetTempPath();
         var directory = new DirectoryInfo(tempPath);
         var newest = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
         // The newest temp file's write time is used only when it is at or after midnight of the
         // local date. It is then returned with its time of day, so the result can be later than
         // the clock's date.
         if (newest != null && newest.LastWriteTime >= today)
         {
            return newest.LastWriteTime;
         }

         return null;
      }

      private static DateTime? DateFromServer()
      {
         var url = "https://www.trial-server.example/freetrial/date";
         var text = Internet.DownloadString(url);
         if (text != null)
         {
            DateTime date;
            // The reply is parsed with the current culture, and missing or unparsable text yields
            // null.
            if (DateTime.TryParse(text, out date))
            {
               return date;
            }
         }

         return null;
      }
   }
}
