/*
 * Defines the request and reply types that pass between the licensing channel's client and
 * responder, and the status and state enums those replies carry. Activate, CheckLicenseState and
 * DeleteDevice are sent as requests; CumulusResponse, LicenseStateResponse and LicenseInfoResponse
 * come back, and LicenseInfoResponse holds its expiration as a protobuf Timestamp.
 */
using Google.Protobuf.WellKnownTypes;

namespace ZANG_Licensing.MgrSvc
{
    /// <summary>
    /// Outcome of a licensing-server request. The API layer, LicenseManager and the channel each
    /// name success in their own way; those names share one value.
    /// </summary>
    public enum eCUMULUS_STATUS
    {
        /// <summary>
        /// Zero is what an unset Status holds, so a reply whose status was never filled in reads as
        /// NONE.
        /// </summary>
        eCUMULUS_STATUS_NONE = 0,
        eCUMULUS_STATUS_OK = 1,
        /// <summary>
        /// Three names share value 1, so CUMULUS_SUCCESS equals OKAY equals eCUMULUS_STATUS_OK,
        /// ToString may print any of them, and a switch cannot list two of them as separate cases.
        /// </summary>
        CUMULUS_SUCCESS = eCUMULUS_STATUS_OK,
        OKAY = eCUMULUS_STATUS_OK,
        /// <summary>
        /// Counting resumes after the value 1: this is 2, CUMULUS_BAD_REQUEST 3, and so on up to
        /// NOTFOUND at 9.
        /// </summary>
        eCUMULUS_STATUS_SOMETHING_WRONG,
        CUMULUS_BAD_REQUEST,
        CUMULUS_OTP_ERROR,
        CUMULUS_NETWORK_ERROR,
        CUMULUS_SERVER_ERROR,
        CUMULUS_INTERNAL_ERROR,
        INTERNALERROR,
        NOTFOUND,
    }

    public enum eLICENSE_STATE
    {
        eLICENSE_STATE_NONE = 0,
        eLICENSE_STATE_VALID = 1,
        STATE_VALID = eLICENSE_STATE_VALID,
        /// <summary>
        /// After STATE_VALID at 1 the numbers go EXPIRED 2, TRIAL_VALID 3, TRIAL_EXPIRED 4 and
        /// UNKNOWN 5.
        /// </summary>
        eLICENSE_STATE_EXPIRED,
        eLICENSE_STATE_TRIAL_VALID,
        eLICENSE_STATE_TRIAL_EXPIRED,
        UNKNOWN,
    }

    public class Activate
    {
        public string OTP { get; set; }
        public string Email { get; set; }
    }

    public class CheckLicenseState
    {
    }

    public class DeleteDevice
    {
    }

    public class CumulusResponse
    {
        public eCUMULUS_STATUS Status { get; set; }
    }

    public class LicenseStateResponse
    {
        public eLICENSE_STATE State { get; set; }
    }

    public class LicenseInfoResponse
    {
        public eLICENSE_STATE State { get; set; }
        public string UserName { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string Host { get; set; }
        public string PartnerID { get; set; }
        public string SKU { get; set; }
        public string OTP { get; set; }
        public string LicenseKey { get; set; }
        /// <summary>
        /// A Timestamp is a reference, so this can be null, and readers use ?. before calling
        /// ToDateTime.
        /// </summary>
        public Timestamp ExpirationDateUTC { get; set; }
        public int TrialDaysleft { get; set; }
    }
}
