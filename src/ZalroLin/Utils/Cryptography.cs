/*
 * Encrypts and decrypts strings with DES in its default CBC mode. The key is the first eight
 * characters of the supplied key string as UTF-8 bytes, and every call uses the same eight-byte
 * IV. Encrypt turns UTF-8 text into Base64 ciphertext and Decrypt reverses it, so a value
 * round-trips only with the same key. Both methods return an empty string on any failure instead
 * of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace ZalroLin.Utils
{
    /// <summary>
    /// Classe per la criptazione dei campi di tipo password nel file xml
    /// </summary>
    public class Cryptography
    {
        public const String Default_EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
        public static string Decrypt(String stringToDecrypt, String sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            byte[] inputByteArray = new byte[stringToDecrypt.Length];

            try
            {
                // A key shorter than eight characters makes Substring throw, and the catch then
                // returns an empty string. Characters after the eighth are ignored.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                var des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the last block and removes its padding; only after
                // this does ms hold the full plaintext.
                cs.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public static string Encrypt(String stringToEncrypt, String sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                var des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
