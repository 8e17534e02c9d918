/*
 * Runs one ManageIT licensing action from the command line and prints its outcome. The first
 * argument sets the network share folder, the second names an IXRARIXProduct member, the third
 * picks the verb, and any later arguments feed that verb. The share must be accepted before any
 * verb runs. Exit code 0 means success, 1 a refused share or a failed action, and 2 a usage error.
 */
using System;
using IXRARIX.Licensing;
using IXRARIX.Link;

namespace ManageITExample
{
    /// <summary>
    /// A host program's part for ManageIT: set the share folder, make one call, print the result.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Fewer than three arguments cannot name a share, a product and a verb; exit code 2
            // marks this usage error, as it does for an unknown verb.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: ManageITExample SHARE PRODUCT load | activate ID PASSWORD | request ID PASSWORD | response FILE | refresh | deactivate");
                return 2;
            }

            // Null means the folder was accepted; otherwise the text says why it was refused, and
            // the tests show the earlier share is then kept.
            string refusal = ManageIT.SetNetworkSharePath(args[0]);
            if (refusal != null)
            {
                Console.WriteLine(refusal);
                return 1;
            }

            // The verbs that take a share are given the path ManageIT now holds rather than the
            // raw argument.
            string share = ManageIT.GetNetworkSharePath;
            // Enum.Parse matches args[1] against the member names case-sensitively, so QM must be
            // written exactly as declared.
            IXRARIXProduct product = (IXRARIXProduct)Enum.Parse(typeof(IXRARIXProduct), args[1]);
            LicenseeResult licensee = null;
            bool ok;
            // Only load and refresh set licensee; the other verbs report success as a bool alone.
            switch (args[2])
            {
                case "load":
                    licensee = ManageIT.Load(product);
                    ok = licensee != null;
                    break;
                case "activate":
                    // args[3] is parsed as the licence ID and args[4] is used as the password.
                    ok = ManageIT.Activate(share, product, int.Parse(args[3]), args[4]);
                    break;
                case "request":
                    ok = ManageIT.GenerateManualRequestFile(share, product, int.Parse(args[3]), args[4]);
                    break;
                case "response":
                    // Here args[3] is the path of the manual response file.
                    ok = ManageIT.ActivateWithResponse(share, product, args[3]);
                    break;
                case "refresh":
                    licensee = ManageIT.Refresh(product);
                    ok = licensee != null;
                    break;
                case "deactivate":
                    ok = ManageIT.Deactivate(product);
                    break;
                default:
                    Console.WriteLine("Unknown verb: " + args[2]);
                    return 2;
            }

            if (!ok)
            {
                // On failure an empty LastError is read as an empty share; any other text is
                // printed as it stands.
                Console.WriteLine(string.IsNullOrEmpty(ManageIT.LastError) ? "No licence in the share folder." : ManageIT.LastError);
                return 1;
            }
            // The format item {3:d} prints the maintenance expiry as a short date in the current
            // culture.
            if (licensee != null)
                Console.WriteLine("{0}: {1}, {2}, expires {3:d}", licensee.License, licensee.Company, licensee.Engineer, licensee.MaintenanceExpires);
            else
                Console.WriteLine("Done.");
            return 0;
        }
    }
}
