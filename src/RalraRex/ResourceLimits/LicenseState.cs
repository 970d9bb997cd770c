namespace RalraRex.ResourceLimits
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum LicenseState
    {
        /// <summary>
        /// OK is value 0, so an unset field of this type reads as OK.
        /// </summary>
        OK,
        TRIAL_EXPIRED,
        LICENSE_EXPIRED,
        OVER_COMPUTER_LIMIT
    }
}
