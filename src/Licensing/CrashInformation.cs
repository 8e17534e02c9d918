/*
 * Carries one licensing crash report: the constructor fixes the product name, version string and
 * reporting cutoff, and the log and stack trace are filled in later, before the report is sent.
 */
using System;

namespace IXRARIX.Licensing
{
   internal class CrashInformation
   {
      internal string ProductName { get; private set; }

      internal string Version { get; private set; }

      internal DateTime ReportingEndDate { get; private set; }

      internal string Log { get; set; }

      internal string StackTrace { get; set; }

      internal CrashInformation(string productName, int majorVersion, DateTime releaseDate)
      {
         ProductName = productName;
         // Only the major number is kept, so 7 becomes "7.0".
         Version = string.Format("{0}.0", majorVersion);
         ReportingEndDate = releaseDate.AddMonths(12);
      }
   }
}
