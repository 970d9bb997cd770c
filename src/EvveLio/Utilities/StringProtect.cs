using EvveLio.Utilities;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Utilities
{
    /// <summary>
    /// Protects strings with DPAPI at machine scope, so the output can be unprotected by any
    /// process on the same machine and on no other machine.
    /// </summary>
    [ComVisible(false)]
    public static class StringProtect
    {
        /// <summary>
        /// This prefix is joined to every seasoning to form the DPAPI entropy; changing it makes
        /// all previously protected strings unreadable.
        /// </summary>
        private static string sad = "245669";
        public static string protect(string data, string seasoning)
        {
            try
            {
                // protect and unprotect must build the entropy the same way, or Unprotect fails.
                string saltedSeasoning = sad + seasoning;

                // Convert data to a byte array.
                byte[] dataBytes = Encoding.Default.GetBytes(data);

                // LocalMachine scope ties the ciphertext to this machine.
                byte[] protectedBytes = System.Security.Cryptography.ProtectedData.Protect(
                    dataBytes, Encoding.UTF8.GetBytes(saltedSeasoning),
                    System.Security.Cryptography.DataProtectionScope.LocalMachine);

                // The ciphertext bytes go to a string as base64, then through UTF-8 inside Zip.
                // unprotect reverses these steps in the opposite order.
                return GZipper.Zip(Convert.ToBase64String(protectedBytes));
            }
			catch(Exception ex) {
				throw;
			}
        }

        public static string unprotect(string protectedData, string seasoning)
        {
            try
            {
                string saltedSeasoning = sad + seasoning;

                // This undoes protect's last steps: base64, inflate, then back to bytes from base64.
                byte[] protectedBytes = Convert.FromBase64String(GZipper.base64DecodeAndGZUncompress(protectedData));

                byte[] unprotectedBytes = System.Security.Cryptography.ProtectedData.Unprotect(
                    protectedBytes, Encoding.UTF8.GetBytes(saltedSeasoning),
                    System.Security.Cryptography.DataProtectionScope.LocalMachine);

                // The ANSI code page must match the one protect used to turn the input into bytes.
                return Encoding.Default.GetString(unprotectedBytes);
            }
			catch(Exception ex) {
				throw;
			}
        }
    }
}
