/*
 * Defines the data-contract messages for the login exchange and the device-ID lookup.
 * AccessTokenRequest sends fixed action, account-type and version values with the user name, and
 * it replaces the password with a hex SHA-256 digest before the request is built. The response
 * types only carry what the server returns: tokens, a status, or a license record. Their
 * parameterless constructors fill every member with empty strings.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace ZANG_Licensing
{
	[DataContract]
	public class AccessTokenRequest
	{
		/// <summary>
		/// These constant fields are readonly with initializers and carry DataMember even though
		/// private, so their fixed values go into every serialized request.
		/// </summary>
		[DataMember]
		private readonly string  action		= "login";
		[DataMember]
		private readonly string  userName;
		[DataMember]
		private readonly string password;
		[DataMember]
		private readonly string accountType = "ADMIN";
		[DataMember]
		private readonly string clientVersion = "1.0";

		/// <summary>
		/// This is the secret SALT to make the passwords harder to crack
		/// </summary>
		private const string SALT = "SALT_PLACEHOLDER";


		public AccessTokenRequest(string userName, string password)
		{
			this.userName = userName;

			// The input to the hash is the constant prefix, then the lowercased password, then the
			// lowercased user name. As a result, "Secret" and "secret" give the same digest, and
			// two users with the same password give different digests. A null password or user
			// name throws at ToLower before any hashing.
			string pw = SALT + password.ToLower() + userName.ToLower();

			using (SHA256 sha256Hash = SHA256.Create())
			{
				byte[] data = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(pw));
				StringBuilder sBuilder = new StringBuilder();
				for (int i = 0; i < data.Length; i++)
				{
					// The "x2" format writes each byte as two lowercase hex digits, so byte 0x0A
					// becomes "0a" and the 32-byte digest becomes a 64-character string.
					sBuilder.Append(data[i].ToString("x2"));
				}
				this.password = sBuilder.ToString();
			}
		}
	}

	/**
	 * 
	 * 
	 * This is the result of a AccessToken call
	 * 
	 *  
	 **/
	[DataContract]
	public class AccessTokenResponse
	{
		[DataMember]
		private readonly string zAuthToken;

		[DataMember]
		private readonly string zReAuthToken;

		[DataMember]
		private WebStatus status;

		/// <summary>
		/// Both tokens start as empty strings and the status as an empty WebStatus. Note that
		/// WebStatus.EStatus throws on an empty status code.
		/// </summary>
		public AccessTokenResponse() {
			zAuthToken = "";
			zReAuthToken = "";
			status = new WebStatus("","");
		}

		/**
		 * 
		 * 
		 * The auth-token to use in this session
		 * 
		 * 
		 * */
		public string AuthToken {
			get { return zAuthToken; }
		}


		/**
		 * 
		 * The reauth-token to use when auth-token doesn't work.
		 * 
		 *  
		 **/
		public string ReAuthToken {
			get{ return zReAuthToken; }
		}

		/**
		 * 
		 * The status from the other side.
		 * 
		 *  
		 **/
		public WebStatus Status {
			get{ return status; }
		}
	}








	[DataContract]
	public class DeviceIDRequest
	{
		public DeviceIDRequest(string id)
		{
			deviceID = id;
		}

		[DataMember]
		private string deviceID;
	}

	[DataContract]
	public class DeviceIDResponse
	{
		public DeviceIDResponse()
		{
			// The license and status start as empty placeholders, so both members are non-null
			// after construction.
			license = new LicenseFromCumulus("", "", "", "");
			status = new WebStatus("", "");
		}

		[DataMember]
		public LicenseFromCumulus license;

		[DataMember]
		public WebStatus status;
	}
}
