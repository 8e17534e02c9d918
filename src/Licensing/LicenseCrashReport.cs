/*
 * Sends licensing exceptions by e-mail as crash reports. SendCrashReport decides whether a report
 * goes out at all, copies the exception's stack trace and message into the CrashInformation, and
 * hands it to Send. Send builds and mails the message and swallows every failure, so errors while
 * mailing do not reach the caller.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;
using System.Security;

namespace IXRARIX.Licensing
{
  // this class is our own crash reporter for exceptions from Licensing code
   internal static class LicenseCrashReport
   { 
      [SecurityCritical]
      internal static void SendCrashReport(CrashInformation information, Exception exception)
      {
         // No report is sent without information, while a debugger is attached, or after the
         // reporting end date. Because ReportingEndDate is the release date plus 12 months,
         // reports stop a year after release.
         if (information == null)  return;
         if (Debugger.IsAttached)   return;
         if (DateTime.Today > information.ReportingEndDate)   return;
         
         information.StackTrace = exception.StackTrace;
         // A log that was never set starts with a fixed header line, and the exception message is
         // then appended after it.
         if (information.Log == null)    information.Log = "Licensing, Startup\n";
         information.Log = information.Log + exception.Message;
         Send(information);
      }

      private static void Send(CrashInformation information)
      {
         SmtpClient client = null;
         MailMessage message = null;
         try
         {
            client = new SmtpClient("mail.vendor.example");
            client.Credentials = new NetworkCredential("<SMTP_USER>", "<SMTP_PASSWORD>");
            client.EnableSsl = true;

            MailAddress to = new MailAddress("crash-report@vendor.example");
            MailAddress from = null;
            try { from = new MailAddress("support@vendor.example"); } catch { from = new MailAddress("crash-report@vendor.example"); }

            message = new MailMessage(from, to);

            string productName = information.ProductName;
            // The subject uses only the first word of the product name, so "Visual Analysis"
            // becomes "Visual". A name whose only space is its first or last character, such as
            // "Visual ", stays whole.
            int space = productName.IndexOf(" ");
            if (space > 0 && space < productName.Length - 1)
            {
               productName = productName.Remove(space);
            }

            message.Subject = string.Format("Licensing Crash: {0} {1}", productName, information.Version);

            message.Body = string.Format("Operating System: {0}\n", Environment.OSVersion.VersionString);
            if (information.StackTrace != null)
            {
               message.Body += ("\n\nSTACK TRACE:\n");
               int length = information.StackTrace.Length;
               if (length > 1750)
               {
                  length = 1750;
               }

               string stackTrace = length < information.StackTrace.Length ? information.StackTrace.Remove(length) : information.StackTrace;
               message.Body += stackTrace;
            }

            if (information.Log != null)
            {
               message.Body += ("\n\nPRODUCT LOG:\n");
               message.Body += information.Log;
            }

            client.Send(message);
         }
         catch
         {
         }
         finally
         {
            // Both objects are disposed whether sending succeeded or failed.
            if (message != null) message.Dispose();
            if (client != null) client.Dispose();
         }
      }
   }
}
