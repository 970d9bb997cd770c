using System;
using System.Security.Cryptography;
using System.Text;
using MellaTix.Utilities;

namespace EvveLio.Utilities
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Encryption
    {
        /// <summary>
        /// Returns the Base64 ciphertext, or "" after logging if any step fails.
        /// </summary>
        public static string EncryptStringTDES(string Message, string Passphrase)
        {
            try
            {
                // Step 1. We hash the passphrase using MD5
                // We use the MD5 hash generator as the result is a 128 bit byte array
                // which is a valid length for the TripleDES encoder we use below

                UTF8Encoding utf8 = new UTF8Encoding();
                var md5ServiceProvider = new MD5CryptoServiceProvider();
                // The same passphrase always yields the same key, which lets DecryptStringTDES
                // rebuild it.
                byte[] md5Key = md5ServiceProvider.ComputeHash(utf8.GetBytes(Passphrase));

                var tdesServiceProvider = new TripleDESCryptoServiceProvider();
                tdesServiceProvider.Key = md5Key;
                // Mode and padding must match DecryptStringTDES or decryption fails.
                tdesServiceProvider.Mode = CipherMode.ECB;
                tdesServiceProvider.Padding = PaddingMode.PKCS7;
                tdesServiceProvider.GenerateIV();

                byte[] dataToEncrypt = utf8.GetBytes(Message);
                try
                {
                    // Step 5. Attempt to encrypt the string
                    ICryptoTransform encryptor = tdesServiceProvider.CreateEncryptor();
                    // PKCS7 pads to 8-byte blocks: 5 bytes become 8 and 8 bytes become 16, and 16
                    // bytes encode to 24 Base64 characters.
                    byte[] results = encryptor.TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length);
                    return Convert.ToBase64String(results);
                }
                finally
                {
                    // Clear the TripleDes and Hashprovider services of any sensitive information
                    tdesServiceProvider.Clear();
                    md5ServiceProvider.Clear();
                }
            }
            catch (Exception ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.CORE);
                return "";
            }
        }

        /// <summary>
        /// Inverse of EncryptStringTDES; each failing step is logged and returns "".
        /// </summary>
        public static string DecryptStringTDES(string Message, string Passphrase)
        {
            UTF8Encoding utf8 = new UTF8Encoding();

            MD5CryptoServiceProvider md5ServiceProvider;
            byte[] md5Key;
            try
            {
                // Step 1. We hash the passphrase using MD5
                // We use the MD5 hash generator as the result is a 128 bit byte array
                // which is a valid length for the TripleDES encoder we use below

                md5ServiceProvider = new MD5CryptoServiceProvider();
                md5Key = md5ServiceProvider.ComputeHash(utf8.GetBytes(Passphrase));
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.CORE);
                return "";
            }
            TripleDESCryptoServiceProvider tdesServiceProvider;
            try
            {
                tdesServiceProvider = new TripleDESCryptoServiceProvider();
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.CORE);
                return "";
            }
            // Key, mode and padding must be the same as those set in EncryptStringTDES.
            tdesServiceProvider.Key = md5Key;
            tdesServiceProvider.Mode = CipherMode.ECB;
            tdesServiceProvider.Padding = PaddingMode.PKCS7;
            tdesServiceProvider.GenerateIV();
            byte[] dataToDecrypt;
            try
            {
                // Step 2. Decode the input string
                // NOTE: Because we are encoding it to base64.
                // you must unencode it from here
                dataToDecrypt = Convert.FromBase64String(Message);
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.CORE);
                return "";
            }
            byte[] results = null;
            try
            {
                // Step 3. We decrypt the string
                ICryptoTransform decryptor = tdesServiceProvider.CreateDecryptor();
                // A length or padding error is logged here; results stays null and "" is returned.
                results = decryptor.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length);
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.CORE);
            }
            finally
            {
                // Step 4. Empty the TripleDes and Hashprovider
                tdesServiceProvider.Clear();
                // The finally block runs before the null check, so both providers are cleared on
                // success and on failure.
                md5ServiceProvider.Clear();
            }
            if (results == null)
            {
                return "";
            }
            // Step 5. Return the decrypted string
            return utf8.GetString(results);
        }
    }
}
