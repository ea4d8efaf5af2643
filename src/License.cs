/*
 * Holds a license in its local form, with a typed UTC expiration date. It is built either from
 * plain values or from a LicenseFromCumulus server record, whose expiration string is parsed as an
 * integer and then converted to a date. Both constructors end in the same Init.
 */
using CommonDotNET;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ZANG_Licensing
{
    public class License
    {
        /// <summary>
        /// The default expiration is new DateTime(), that is DateTime.MinValue.
        /// LicenseManager.SetLicense treats that value as empty and rejects it.
        /// </summary>
        public License(string sku = "", string licensekey = "", string licensestate = "", DateTime expirationdate = new DateTime())
        {
            Init(sku, licensekey, licensestate, expirationdate);
        }
        public License(LicenseFromCumulus lfc)
        {
            // Convert.ToInt64 throws on a non-numeric string and returns 0 for null. Only a null
            // result from the ToUtcDateTime helper reaches the exception below.
            var dt = ((long?)Convert.ToInt64(lfc.expirationDate)).ToUtcDateTime();
            if (dt == null)
            {
                throw new Exception("Expiration Date from Cumulus Server invalid!");
            }
            Init(lfc.sku, lfc.licenseKey, lfc.licenseState, dt.Value);
        }


        [DataMember]
        public string sku { get; set; }
        [DataMember]
        public string licenseKey { get; set; }
        [DataMember]
        public string licenseState { get; set; }
        [DataMember]
        public DateTime expirationDate { get; set; }




        private void Init(string sku, string licenseKey, string licenseState, DateTime expirationDate)
        {
            this.sku = sku;
            this.licenseKey = licenseKey;
            this.licenseState = licenseState;
            this.expirationDate = expirationDate;
        }
    }
}
