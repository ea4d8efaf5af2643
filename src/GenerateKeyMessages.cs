/*
 * Defines the request and response used to ask the server for a key for a device ID. The request
 * always names the same SKU, and the response returns the ID, status, URL and key as plain
 * strings.
 */
using System.Runtime.Serialization;

namespace ZANG_Licensing
{
    [DataContract]
    public class GenerateKeyRequest
    {
        public GenerateKeyRequest(string id)
        {
            this.id = id;
            // The SKU is fixed here, but the setter lets a caller replace it before the request is
            // sent.
            this.sku = "mobilesecurity_renew_100Y";
        }

        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string sku { get; set; }
    }

    [DataContract]
    public class GenerateKeyResponse
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public string status { get; set; }

        [DataMember]
        public string url { get; set; }

        [DataMember]
        public string key { get; set; }

    }
}
