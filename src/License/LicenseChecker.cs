/*
 * Answers every license check with true; the showerror argument does not change the result.
 */
using System.Security.Cryptography;

namespace AddinImpl.License
{
    /// <summary>
    /// Simple Production LicenseChecker implementation
    /// </summary>
    /// 
    public class LicenseChecker
    {
        public bool IsLicenseValid(bool showerror)
        {
            return _IsLicenseValid(showerror);
        }
        private bool _IsLicenseValid(bool showerror)
        {
            return true;
        }
    }
}
