/*
 * Scrambles text by adding to each character a shift taken cyclically from the password followed
 * by a fixed salt, keeping only the low 8 bits; Decrypt subtracts the same shifts. Both reset the
 * shared position first, so each call starts again at the first key character.
 */
using System.Text;

namespace IXRARIX.Licensing
{
   internal class SimpleEncrypt
   {
      private string key;
      private string salt;
      private int position;

      internal SimpleEncrypt(string password)
      {
         salt = "<SIMPLE_ENCRYPT_SALT>";
         key = password + salt;
         position = 0;
      }

      internal string Encrypt(string text)
      {
         position = 0;
         StringBuilder result = new StringBuilder();
         for (int i = 0; i < text.Length; i++)
         {
            int character = text[i];
            int shift = NextShift();
            int value = character + shift;
            // Only the low byte is kept, so results wrap at 256. With a shift of 65, code 250
            // encodes to 59 and decodes as 59 - 65 = -6, which masks back to 250. Characters above
            // 255 do not come back.
            char encoded = (char)(value & 0xff);
            result.Append(encoded);
         }

         return result.ToString();
      }

      internal string Decrypt(string text)
      {
         if (!(text.Length > 0)) return "";

         position = 0;
         StringBuilder result = new StringBuilder();
         for (int i = 0; i < text.Length; i++)
         {
            int character = text[i];
            int shift = NextShift();
            int value = character - shift;
            char decoded = (char)(value & 0xff);
            result.Append(decoded);
         }

         return result.ToString();
      }

      private int NextShift()
      {
         int shift = key[position];
         // Key characters with codes above 75 give a shift of 3, so 'A' shifts by 65 but 'a' only
         // by 3.
         if (shift > 75) shift = 3;
         position++;
         if (!(position < key.Length)) position = 0;
         return shift;
      }
   }
}
