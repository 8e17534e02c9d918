/*
 * Turns a path on a mapped network drive into its UNC form by asking WNetGetConnection in mpr.dll
 * which share the drive letter is connected to.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace IXRARIX.Licensing
{
   public static class NativeMethods
   {
      [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPWStr)] string localName, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder remoteName, ref int length);

      public static string GetUNCPath(string originalPath)
      {
         // Only paths longer than two characters that start with a letter and a colon are looked
         // up. Anything else, such as a bare "Z:" or a path that is already UNC, is returned
         // unchanged.
         if (originalPath.Length <= 2 || originalPath[1] != ':') return originalPath;
         char driveLetter = originalPath[0];
         if (!(driveLetter >= 'a' && driveLetter <= 'z') && (driveLetter < 'A' ||
                                                             driveLetter > 'Z'))
            return originalPath;
         var sb = new StringBuilder(512);
         int length = sb.Capacity;
         int error = NativeMethods.WNetGetConnection(originalPath.Substring(0, 2), sb, ref length);
         if (error != 0)
            return originalPath;
         // Example: with Z: mapped to \\server\share, "Z:\data\a.txt" loses its root "Z:\" and
         // becomes \\server\share\data\a.txt.
         var path = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
         return Path.Combine(sb.ToString().TrimEnd(), path);

      }
   }
}
