/*
 * Plain holder for the authentication values that LicenseDB also stores. Only ServerType is
 * computed.
 */
using System.Security;

namespace ZANG_Licensing
{
    public class UserCredentials
    {
        public UserCredentials()
        {

        }

        public string Host
        {
            get;
            set;
        }
        public string PartnerID
        {
            get;
            set;
        }

        public string DeviceID
        {
            get;
            set;
        }

        public string DeviceName
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public string AuthToken
        {
            get;
            set;
        }

        public string ReAuthToken
        {
            get;
            set;
        }

        public CumulusServer.ServerType ServerType
        {
            // Computed on every read by looking Host up in CumulusServer.dict_URLServerType. Host
            // must be set to one of that lookup's keys before this is read.
            get { return CumulusServer.dict_URLServerType[Host]; }
        }
    }
}
