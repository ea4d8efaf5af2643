/*
 * Holds the status code and description that the server returns, and maps the string code to
 * StatusEnum through a fixed lookup table. Message responses embed it, and LicenseManager checks
 * EStatus after calls that return no data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace ZANG_Licensing
{
    // This is the entity to check on the status.
    [DataContract]
    public class WebStatus
    {
        /// <summary>
        /// Both arguments default to empty strings, so a status built without arguments holds ""
        /// rather than null.
        /// </summary>
        public WebStatus(string status = "", string status_description = "")
        {
            Init(status, status_description);
        }

        [DataMember]
        public string status_description { get; set; }

        [DataMember]
        public string status { get; set; }


        public StatusEnum EStatus
        {
            get
            {
                // The lookup is exact and case-sensitive. A code not in the table, including the
                // empty default, throws KeyNotFoundException, and a null code throws
                // ArgumentNullException.
                return dict_StatusEnum[status];
            }
        }


        private void Init(string s, string sd)
        {
            status = s;
            status_description = sd;
        }

        /// <summary>
        /// The table has seven entries, one per enum member. The server code
        /// "ERROR_SUBSCRIPTION_VALIDATION_FAILED" maps to SUBSCRIPTION_VALIDATION_FAILED, without
        /// the prefix.
        /// </summary>
        static Dictionary<string, StatusEnum> dict_StatusEnum = new Dictionary<string, StatusEnum>()
        {
            { "ERROR_DEFAULT",           StatusEnum.ERROR_DEFAULT  },
            { "OK",                      StatusEnum.OK },
            { "AUTH_FAILED",             StatusEnum.AUTH_FAILED },
            { "DEVICE_AUTH_ERROR",       StatusEnum.DEVICE_AUTH_ERROR},
            { "ERROR",                   StatusEnum.ERROR },
            { "ERROR_SUBSCRIPTION_VALIDATION_FAILED",      StatusEnum.SUBSCRIPTION_VALIDATION_FAILED },
            { "INVALID_TOKEN",           StatusEnum.INVALID_TOKEN}
        };


        public enum StatusEnum
        {
            ERROR_DEFAULT, // DEFAULT STATE
            OK, // Everything ok!
            AUTH_FAILED, // Failed to authenticate...
            DEVICE_AUTH_ERROR,
            ERROR, // Neutral Error
            SUBSCRIPTION_VALIDATION_FAILED, // Subscription Validation Failed
            INVALID_TOKEN // Invalid Token
        }

    }
}
