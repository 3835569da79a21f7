using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Mibera.Enterprise.Core.Utilities
{
    /// <summary>
    /// Encrypts the parameters of the links that a mail carries, so that only the workflow
    /// website, which holds the same CryptoKey, can read them.
    /// </summary>
    public static class CRYPTO
    {
        /// <summary>
        /// AES-256 in CBC mode, its key the SHA-256 hash of the CryptoKey setting; returns Base64
        /// of a fresh random IV followed by the cipher text of the UTF-8 text.
        /// </summary>
        public static string Encrypt(string sText)
        {
            using (Aes oAes = Aes.Create())
            {
                using (SHA256 oSha = SHA256.Create())
                {
                    oAes.Key = oSha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["CryptoKey"]));
                }
                oAes.GenerateIV();
                byte[] bytePlain = Encoding.UTF8.GetBytes(sText);
                using (ICryptoTransform oEncryptor = oAes.CreateEncryptor())
                {
                    byte[] byteCipher = oEncryptor.TransformFinalBlock(bytePlain, 0, bytePlain.Length);
                    byte[] byteResult = new byte[oAes.IV.Length + byteCipher.Length];
                    oAes.IV.CopyTo(byteResult, 0);
                    byteCipher.CopyTo(byteResult, oAes.IV.Length);
                    return Convert.ToBase64String(byteResult);
                }
            }
        }
    }
}
