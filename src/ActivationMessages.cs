/*
 * Defines the activation request and response sent to the licensing server. The short constructor
 * fills the device fields from the running machine and the product store, while the long one takes
 * them from the caller. The remaining members are fixed defaults or fields the caller assigns
 * before sending. The response is a plain bag of public fields: the status, the auth and reauth
 * tokens, the partner ID and account values.
 */
using System.Runtime.Serialization;
using CommonDotNET;
using CommonStore;
using ProductInfo;

namespace ZANG_Licensing
{
	[DataContract]
	public class ActivationRequest
	{

		/// <summary>
		/// These public fields are initialized with fixed values that go out in every request
		/// unless a caller overwrites them, since all of them are public and writable.
		/// </summary>
		[DataMember]
		public string action               = "ActivateUsingOTP";
		[DataMember]
		public string deviceModel          = "PC";
		[DataMember]
		public string accountType          = "ZA_AR";
		[DataMember]
		public string clientVersion        = "1.0";
		[DataMember]
		public string password;
		[DataMember]
		public string deviceID;
		[DataMember]
		public string deviceName;
		[DataMember]
		public string deviceType           = "PC";
		[DataMember]
		public string deviceOS;
		[DataMember]
		public string deviceSerialNumber;
		[DataMember]
		public string accessToken;
		[DataMember]
		public string userName;
		[DataMember]
		public string zReAuthToken;
		[DataMember]
		public string activationID;
		[DataMember]
		public string userEmail;
        [DataMember]
        public string oem;

        /// <summary>
        /// The static registry is created on first read of AR_Registry and then reused by every
        /// instance for the life of the process.
        /// </summary>
        static private LicensingRegistry _Registry = null;
        static private LicensingRegistry AR_Registry
        {
            get
            {
                if (null == _Registry)
                    _Registry = new LicensingRegistry();

                return _Registry;
            }
        }

        /// <summary>
        /// The device ID comes from the product store's client ID. The name comes from the machine
        /// name, and the OS comes from the running OS version. The serial number is left null.
        /// </summary>
        public ActivationRequest(string pw)
		{
			password = pw;
			deviceID = ProductInfoStore.Instance.ClientID.ToString();
			deviceName = System.Environment.MachineName;

            var osVersion = System.Environment.OSVersion.Version;
			// The OS version is written as major.minor.build without the revision, so version
			// 10.0.19045.0 is sent as "10.0.19045".
			deviceOS = string.Format("{0}.{1}.{2}", osVersion.Major, osVersion.Minor, osVersion.Build);
			Logger.Info("DeviceOS: " + deviceOS);

			deviceSerialNumber = null;
		}

		/// <summary>
		/// Here every device field comes from the caller; the serial number is optional and stays
		/// null when omitted.
		/// </summary>
		public ActivationRequest(string pw, string id, string name, string os, string sn = null)
		{
			password = pw;
			deviceID = id;
			deviceName = name;
			deviceOS = os;
			deviceSerialNumber = sn;
		}
	}

	[DataContract]
	public class ActivationResponse
	{
		[DataMember]
		public WebStatus status;
		[DataMember]
		public string zAuthToken;
		[DataMember]
		public string zReAuthToken;
		[DataMember]
		public string partnerId;
		[DataMember]
		public string fw_user_id;
		[DataMember]
		public string fw_user_password;
		[DataMember]
		public string userName;
	}


}
