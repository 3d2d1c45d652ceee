/*
 * Turns strings into Base64 text protected by the Windows data protection API, and back again,
 * using a fixed entropy array and machine scope. Null or empty input is returned unchanged. Any
 * failure is logged and gives an empty string.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace AddinImpl.License
{
    /// <summary>
    /// Password encryption helper based on the Windows data protection API
    /// </summary>
    /// 
    public class SimpleCrypt
    {
        /// <summary>
        /// Protect and Unprotect must get the same bytes, so changing them makes values stored
        /// earlier unreadable.
        /// </summary>
        private byte[] OptionalEntropy = new byte[] { 1, 2, 3, 4, 5, 6, 7 };
        // Scope protected to this machine
        private DataProtectionScope Scope = DataProtectionScope.LocalMachine;

        public SimpleCrypt()
        {
        }

        public string Encrypt(string src)
        {
            return _Encrypt(src);
        }
        private string _Encrypt(string src)
        {
            string res;
            if (!string.IsNullOrEmpty(src))
            {
                try
                {
                    // UTF-16 bytes here must match the Encoding.Unicode decoding in _Decrypt.
                    byte[] data = Encoding.Unicode.GetBytes(src);
                    res = Convert.ToBase64String(ProtectedData.Protect(data, OptionalEntropy, Scope));
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "  Can't encrypt password");
                    res = string.Empty;
                }
            }
            else
            {
                return src;
            }
            return res;
        }
        public string Decrypt(string src)
        {
            return _Decrypt(src);
        }
        private string _Decrypt(string src)
        {
            string res;
            if (!string.IsNullOrEmpty(src))
            {
                try
                {
                    // Text that is not Base64 throws in FromBase64String and ends in the catch
                    // below, as does data protected on another machine or with other entropy.
                    byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(src), OptionalEntropy, Scope);
                    res = Encoding.Unicode.GetString(data);
                } 
                catch (Exception ex)
                {
                    Logger.Log(ex, " Can't decrypt password");
                    res = string.Empty;
                }
            }
            else
            {
                return src;
            }
            return res;
        }
    }
}
