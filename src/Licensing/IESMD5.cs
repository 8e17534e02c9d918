/*
 * Hashes text as UTF-8 with SHA-256 and returns the first 32 lowercase hex characters, which cover
 * the first 16 of the 32 hash bytes.
 */
using System.Text;

namespace IXRARIX.Licensing
{
   internal static class IESMD5
   {
      internal static string Hash(string text)
      {
         using (var sha = System.Security.Cryptography.SHA256.Create())
         {
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            var builder = new StringBuilder();
            foreach (var c in hash)
            {
               builder.Append(c.ToString("x2"));
            } 
            
            return builder.ToString(0, 32).ToLower();
         }
      }
   }
}
