/*
 * Symmetric DES helpers plus a reader for the ConnectionString app setting, which DataFunction and
 * EventFile call when constructed. Encrypt UTF-8 encodes the text, encrypts it with DES under a
 * key taken from the first eight characters of the given key and a fixed IV, and returns Base64.
 * Decrypt reverses those steps, so a value round-trips only when both calls share the same first
 * eight key characters. Both methods turn any exception into an empty string.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Synchronization
{
    public class Cryptographys
    {
        public static String GetDecryptedConnectionString()
        {

            // Returns the setting exactly as stored, with no decryption; a missing key makes the
            // indexer return null and ToString throw.
            return ConfigurationSettings.AppSettings["ConnectionString"].ToString();

        }

        public static string Decrypt(string stringToDecrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            byte[] inputByteArray = new byte[stringToDecrypt.Length];
            try
            {
                // A key shorter than eight characters makes Substring throw, and the catch turns
                // that into an empty string.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the last block and handles its padding; without it the
                // final bytes would never reach the memory stream.
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        public static string Encrypt(string stringToEncrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };

            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }
    }
}
