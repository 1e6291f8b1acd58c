/*
 * Grants mesh output with no condition; the check always returns true.
 */
namespace Ralvirix.Environment.Services
{
    public class LicenseService
        : ILicenseService
    {
        #region ILicenseService impl

        public bool IsMeshOutputAllowed()
        {
            return true;
        }

        #endregion
    }
}
