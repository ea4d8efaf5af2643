/*
 * Holds a snapshot of one device's license details for passing between components; the constructor
 * defaults State to valid and TrialDaysLeft to −1 until they are set.
 */
using System;
using ZANG_Licensing.MgrSvc;

namespace ZANG_Licensing
{
    public class LicenseInfo
    {
        public LicenseInfo()
        {
            State = eLICENSE_STATE.STATE_VALID;
            TrialDaysLeft = -1;
        }
        public string UserName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Host { get; set; }
        public string PartnerId { get; set; }
        public string Sku { get; set; }
        public string OTP { get; set; }
        public string LicenseKey { get; set; }
        /// <summary>
        /// Left at DateTime.MinValue unless assigned.
        /// </summary>
        public DateTime ExpirationDateUTC { get; set; }
        public eLICENSE_STATE State { get; set; }
        public Int32 TrialDaysLeft { get; set; }
    }
}
