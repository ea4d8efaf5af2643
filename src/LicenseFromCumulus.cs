/*
 * Carries a license record in the form the server sends it. All four fields are strings, including
 * the expiration date, which License parses as an integer.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace ZANG_Licensing
{
    [DataContract]
    public class LicenseFromCumulus
    {
        /// <summary>
        /// Every argument defaults to an empty string, so the parameterless form gives four empty
        /// fields rather than nulls.
        /// </summary>
        public LicenseFromCumulus(string sku = "", string licensekey = "", string licensestate = "", string expirationdate = "")
        {
            Init(sku, licensekey, licensestate, expirationdate);
        }

        [DataMember]
        public string sku { get; set; }
        [DataMember]
        public string licenseKey { get; set; }
        [DataMember]
        public string licenseState { get; set; }
        [DataMember]
        public string expirationDate { get; set; }


        private void Init(string sku, string licenseKey, string licenseState, string expirationDate)
        {
            this.sku = sku;
            this.licenseKey = licenseKey;
            this.licenseState = licenseState;
            this.expirationDate = expirationDate;
        }

    }
}
