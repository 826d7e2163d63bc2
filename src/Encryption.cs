using System;
using System.Text;
using System.Security.Cryptography;

namespace SertService
{
    /// <summary>
    /// One-way hashing: the same text always yields the same hex string, and there is no way back
    /// to the input.
    /// </summary>
    public class Encryption
    {
        private static string getPasswordHash(string value)
        {
            // Read encoded password. Create memory stream for that encoded password.
            byte[] encodedPassword = Encoding.UTF8.GetBytes(value); // encode password to byte array
            System.IO.Stream passwordStream = new System.IO.MemoryStream(encodedPassword); // and make stream from that array
            return getHash(passwordStream);
        }

        // use your windows MD5 class from Cryptography provider and compute it
        private static string getHash(System.IO.Stream st)
        {
            MD5CryptoServiceProvider md5provider = new MD5CryptoServiceProvider();

            byte[] bytePass = md5provider.ComputeHash(st); // Compute the MD5 hash of the stream
            String resultPassword = "";
            // And for every byte in that array, append it as hexadecimal text
            for (int i = 0; i < bytePass.Length; i++)
            {
                // Each byte gives one or two uppercase hex digits (0x0A gives "A", 0xAB gives
                // "AB"), so results run 16 to 32 characters.
                resultPassword += String.Format("{0:X1}", bytePass[i]);
            }

            return resultPassword;
        }

        public string Encrypt(string value)
        {
            return getPasswordHash(value);
        }
    }
}
