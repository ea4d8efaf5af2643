/*
 * Talks to the Cumulus licensing web service: activation by OTP, access tokens, license lookup,
 * device deletion and event posting. The synchronous methods send through PostJSON, which uses a
 * new WebClient with the system proxy, catches every exception and returns an empty string on
 * failure; the async methods use one shared HttpClient and let exceptions reach the caller. Most
 * calls write the service's reply status into the static webStatus, so LastWebStatus shows
 * whichever call wrote last. Activation fills the request with this machine's ID, name and OS
 * version, then tries production and falls back to staging, copying credentials into
 * UserCredentials only on success. CumulusServer maps server types to base URLs and appends
 * endpoint paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using CommonDotNET;
using ZANG_Licensing.MgrSvc;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZANG_Licensing
{
    public class CumulusAPI
    {
        /// <summary>
        /// Used only by the async methods; the sync methods build their own WebClient in PostJSON.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Starts with empty status and description; left untouched by calls that return early on
        /// bad input or fail before a reply is parsed.
        /// </summary>
        private static WebStatus webStatus = new WebStatus("","");
        public static WebStatus LastWebStatus => webStatus;

        private static LicensingRegistry _Registry = null;
        /// <summary>
        /// Created on first read, not when the class loads.
        /// </summary>
        private static LicensingRegistry API_Registry
        {
            get
            {
                if (_Registry == null) _Registry = new LicensingRegistry();
                return _Registry;
            }
        }

        /// <summary>
        /// Every member is static, so no instance is ever created.
        /// </summary>
        private CumulusAPI() { }

        /// <summary>
        /// An empty OTP returns BAD_REQUEST with no network call; uc is written only when one of
        /// the two server attempts succeeds.
        /// </summary>
        public static eCUMULUS_STATUS ActivateOTPSync(string otp, ref UserCredentials uc)
        {
            if (string.IsNullOrEmpty(otp))
            {
                CommonDotNET.Logger.Warning("No OTP provided!");
                return eCUMULUS_STATUS.CUMULUS_BAD_REQUEST;
            }

            var aRequest = new ActivationRequest(otp);
            SetCommonActivationRequestFields(aRequest);

            CommonDotNET.Logger.Info("Attempting to activate OTP");
            return AttemptActivateProductionThenStaging(aRequest, ref uc);
        }

        public static eCUMULUS_STATUS ActivateRetailOTP(string otp, string email, ref UserCredentials uc)
        {
            if (string.IsNullOrEmpty(otp) || string.IsNullOrEmpty(email))
            {
                CommonDotNET.Logger.Warning("No OTP or Email provided!");
                return eCUMULUS_STATUS.CUMULUS_BAD_REQUEST;
            }

            // The initializer runs before SetCommonActivationRequestFields. That method sets only
            // the device ID, name and OS, so the retail action, account type, token and email set
            // here are kept.
            var aRequest = new ActivationRequest(otp) 
            {
            	action = "ActivateUsingRetailOtp",
            	accountType = "OTP_TOKEN_RETAIL",
            	accessToken = otp, 
            	userEmail = email 
            };
            SetCommonActivationRequestFields(aRequest);
            CommonDotNET.Logger.Info("Attempting to activate Retail OTP with Email: " + email);
            return AttemptActivateProductionThenStaging(aRequest, ref uc);
        }

        /// <summary>
        /// Returns an empty string when either credential is empty, when PostJSON yields nothing or
        /// when parsing throws. webStatus changes only when a reply was parsed.
        /// </summary>
        public static string GetAccessTokenSync(string userName, string password, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                CommonDotNET.Logger.Warning("No username or password provided!");
                return string.Empty;
            }

            string strAuthToken = string.Empty;
            try
            {
                string strJsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(new AccessTokenRequest(userName, password));
                string strResponse = PostJSON(CumulusServer.GetAccessTokenURL(st), strJsonBody);
                if (!string.IsNullOrEmpty(strResponse))
                {
                    var objRsp = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessTokenResponse>(strResponse);

                    webStatus = objRsp.Status;
                    strAuthToken = objRsp.AuthToken;
                }
                else
                {
                    CommonDotNET.Logger.Warning("GetAccessToken failed!");
                }
            }
            catch (Exception ex)
            {
                CommonDotNET.Logger.Warning("GetAccessTokenSync exception: {0}", ex);
            }
            finally
            {
                // Only whether a token arrived is logged, never the token itself.
                CommonDotNET.Logger.Info("GetAccessTokenSync exiting, token received: " + !string.IsNullOrEmpty(strAuthToken));
            }

            return strAuthToken;
        }
        
        /// <summary>
        /// Returns a License only when the reply status is OK. Missing input, an empty reply, a
        /// non-OK status or an exception all return null.
        /// </summary>
        public static License GetLicenseSync(string authToken, string deviceId, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(authToken) || string.IsNullOrEmpty(deviceId))
            {
                CommonDotNET.Logger.Warning("No authToken or deviceId provided!");
                return null;
            }

            License lic = null;
            try
            {
                string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(new DeviceIDRequest(deviceId));
                // PostJSON uploads raw bytes, so the JSON content type and the access token header
                // are supplied here.
                var dictHeaders = new Dictionary<string, string>() { { "Content-Type", "application/json" },
                                                                     { "Z-ACCESS-TOKEN", authToken } };
                string strResponse = PostJSON(CumulusServer.GetLicenseURL(st), strJsonData, dictHeaders);
                if (!string.IsNullOrEmpty(strResponse))
                {
                    var deviceIdResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceIDResponse>(strResponse);

                    webStatus = deviceIdResponse.status;
                    if (WebStatus.StatusEnum.OK == deviceIdResponse.status.EStatus)
                    {
                        lic = new License(deviceIdResponse.license);
                    }
                    else
                    {
                        CommonDotNET.Logger.Warning("License response not OK: {0}", deviceIdResponse.status.EStatus);
                    }
                }
                else
                {
                    CommonDotNET.Logger.Warning("GetLicense failed!");
                }
            }
            catch (Exception ex)
            {
                CommonDotNET.Logger.Warning("GetLicenseSync exception: {0}", ex);
            }
            finally
            {
                // Logs the result even when it is null.
                CommonDotNET.Logger.Info("GetLicenseSync exiting returning: {0}", lic);
            }

            return lic;
        }

        /// <summary>
        /// Reports its outcome only through LastWebStatus. An empty reply, which is how PostJSON
        /// signals any transport failure, sets ERROR, while an exception during parsing leaves the
        /// previous status in place.
        /// </summary>
        public static void DeleteDeviceSync(string authToken, string deviceId, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(authToken) || string.IsNullOrEmpty(deviceId))
            {
                CommonDotNET.Logger.Warning("No authToken or deviceId provided!");
                return;
            }

            try
            {
                string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(new DeviceIDRequest(deviceId));
                var dictHeaders = new Dictionary<string, string>() { { "Content-Type", "application/json" },
                                                                     { "Z-ACCESS-TOKEN", authToken } };
                string strResponse = PostJSON(CumulusServer.GetDeleteDeviceURL(st), strJsonData, dictHeaders);
                if (!string.IsNullOrEmpty(strResponse))
                {
                    var deviceIdResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceIDResponse>(strResponse);
                    webStatus = deviceIdResponse.status;
                }
                else
                {
                    CommonDotNET.Logger.Warning("DeleteDevice failed!");
                    webStatus = new WebStatus("ERROR", "");
                }
            }
            catch (Exception ex)
            {
                CommonDotNET.Logger.Warning("DeleteDeviceSync exception: {0}", ex);
            }
            finally
            {
                CommonDotNET.Logger.Info("DeleteDeviceSync exiting with status: {0}", webStatus);
            }

            return;
        }

        /// <summary>
        /// Unlike the calls above there is no try/catch; an empty response sets LastWebStatus to
        /// ERROR.
        /// </summary>
        public static void PostEvent(string authToken, string deviceId, SBACipolla.IncidentStatus status, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                CommonDotNET.Logger.Warning("No authToken provided!");
                return;
            }

            EventMessage msg = new EventMessage();
            // Only the token is checked; deviceId goes into the event as given.
            msg.AddIncidentEvent(deviceId, status, "");
            string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(msg);

            var dictHeaders = new Dictionary<string, string>() { { "Content-Type", "application/json" },
                                                                 { "Z-ACCESS-TOKEN", authToken } };

            // The full request body is logged before it is sent.
            CommonDotNET.Logger.Info("Posting - URL:" + CumulusServer.GetPostEventURL(st) + " jsonData:" + strJsonData);

            string strResponse = PostJSON(CumulusServer.GetPostEventURL(st), strJsonData, dictHeaders);

            CommonDotNET.Logger.Info("Response: " + strResponse);
            // JsonConvert returns null for the empty string PostJSON gives on failure, so the
            // null-conditional falls back to an ERROR status.
            var deviceIdResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceIDResponse>(strResponse);
            webStatus = deviceIdResponse?.status ?? new WebStatus("ERROR", "");
        }

        /// <summary>
        /// Same flow as PostEvent, but the event carries a survey response instead of an incident
        /// status.
        /// </summary>
        public static void PostFeedbackEvent(string authToken, string deviceId, UI.SurveyResponse response, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                CommonDotNET.Logger.Warning("No authToken provided!");
                return;
            }

            EventMessage msg = new EventMessage();
            msg.AddFeedbackEvent(deviceId, response, "");

            string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(msg);

            var dictHeaders = new Dictionary<string, string>() { { "Content-Type", "application/json" },
                                                                 { "Z-ACCESS-TOKEN", authToken } };

            CommonDotNET.Logger.Info("Posting - URL: " + CumulusServer.GetPostEventURL(st) + " jsonData: " + strJsonData);

            string strResponse = PostJSON(CumulusServer.GetPostEventURL(st), strJsonData, dictHeaders);
            CommonDotNET.Logger.Info("Response: " + strResponse);

            var deviceIdResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceIDResponse>(strResponse);
            webStatus = deviceIdResponse?.status ?? new WebStatus("ERROR", "");
        }


        /// <summary>
        /// Async methods cannot take ref parameters, so credentials come back through the Ref
        /// wrapper. Unlike the sync path, every failure, including network trouble, is reported as
        /// OTP_ERROR, and HttpClient or parsing exceptions propagate to the caller.
        /// </summary>
        public static async Task<eCUMULUS_STATUS> ActivateOTPAsync(string otp, Ref<UserCredentials> refUC)
        {
            if (string.IsNullOrEmpty(otp))
            {
                CommonDotNET.Logger.Warning("No OTP provided!");
                return eCUMULUS_STATUS.CUMULUS_BAD_REQUEST;
            }

            var aRequest = new ActivationRequest(otp);
            SetCommonActivationRequestFields(aRequest);

            // Any non-success from production, whether a server error or otherwise, retries on
            // staging with the same request object.
            eCUMULUS_STATUS activationResult = await ActivateOTPAsync(CumulusServer.ServerType.PRODUCTION, aRequest, refUC);
            if (activationResult != eCUMULUS_STATUS.CUMULUS_SUCCESS)
            {
                activationResult = await ActivateOTPAsync(CumulusServer.ServerType.STAGING, aRequest, refUC);
            }

            if (activationResult == eCUMULUS_STATUS.CUMULUS_SUCCESS)
            {
                return eCUMULUS_STATUS.CUMULUS_SUCCESS;
            }
            else
            {
                return eCUMULUS_STATUS.CUMULUS_OTP_ERROR;
            }
        }

        /// <summary>
        /// There is no try/catch and no check of the HTTP status code, so the body is parsed
        /// whatever the response was, and failures throw to the caller.
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string userName, string password, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                CommonDotNET.Logger.Warning("No username or password provided!");
                return string.Empty;
            }

            HttpContent strContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new AccessTokenRequest(userName, password)), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(CumulusServer.GetAccessTokenURL(st), strContent);
            var responseString = await response.Content.ReadAsStringAsync();

            var objRsp = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessTokenResponse>(responseString);
            webStatus = objRsp.Status;

            return objRsp.AuthToken;
        }

        public static async Task<License> GetLicenseAsync(string authToken, string deviceId, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(authToken) || string.IsNullOrEmpty(deviceId))
            {
                CommonDotNET.Logger.Warning("No authToken or deviceId provided!");
                return null;
            }

            HttpContent strContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new DeviceIDRequest(deviceId)), Encoding.UTF8, "application/json");
            // The token is added to the content headers, whereas the sync path passes it through
            // the WebClient headers.
            strContent.Headers.Add("Z-ACCESS-TOKEN", authToken);
            var response = await client.PostAsync(CumulusServer.GetLicenseURL(st), strContent);
            var responseString = await response.Content.ReadAsStringAsync();

            var objRsp = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceIDResponse>(responseString);

            webStatus = objRsp.status;
            // The status is recorded before the check, so LastWebStatus shows a non-OK reply even
            // though null is returned.
            if (WebStatus.StatusEnum.OK != objRsp.status.EStatus)
            {
                CommonDotNET.Logger.Warning("License response not OK: {0}", objRsp.status.EStatus);
                return null;
            }
            return new License(objRsp.license);
        }

        public static async Task DeleteDeviceAsync(string authToken, string deviceId, CumulusServer.ServerType st)
        {
            if (string.IsNullOrEmpty(authToken) || string.IsNullOrEmpty(deviceId))
            {
                CommonDotNET.Logger.Warning("No authToken or deviceId provided!");
                return;
            }

            // Reports only through LastWebStatus, like the sync version, but exceptions are not
            // caught here.
            HttpContent strContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new DeviceIDRequest(deviceId)), Encoding.UTF8, "application/json");
            strContent.Headers.Add("Z-ACCESS-TOKEN", authToken);
            var response = await client.PostAsync(CumulusServer.GetDeleteDeviceURL(st), strContent);
            var responseString = await response.Content.ReadAsStringAsync();

            var objRsp = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceIDResponse>(responseString);

            webStatus = objRsp.status;
        }

        #region private methods

        /// <summary>
        /// Production is tried first and staging only after a failure, so at most one attempt
        /// writes to uc. The final code depends only on the last attempt: a production server error
        /// followed by an empty staging reply gives NETWORK_ERROR, while a production network error
        /// followed by a staging server error gives OTP_ERROR.
        /// </summary>
        private static eCUMULUS_STATUS AttemptActivateProductionThenStaging(ActivationRequest aRequest, ref UserCredentials uc)
        {
            eCUMULUS_STATUS activationResult;

            Logger.Info("Attempting Activation on Production Server");
            activationResult = ActivateOTPSync(CumulusServer.ServerType.PRODUCTION, aRequest, ref uc);
            if (activationResult != eCUMULUS_STATUS.CUMULUS_SUCCESS)
            {
                Logger.Info("Attempting Activation on Staging Server");
                activationResult = ActivateOTPSync(CumulusServer.ServerType.STAGING, aRequest, ref uc);
            }

            if (eCUMULUS_STATUS.CUMULUS_SUCCESS == activationResult)
            {
                Logger.Info("Successfully activated OTP!");
                return eCUMULUS_STATUS.CUMULUS_SUCCESS;
            }
            else if (eCUMULUS_STATUS.CUMULUS_NETWORK_ERROR == activationResult)
            {
                Logger.Info("Network Error!");
                return eCUMULUS_STATUS.CUMULUS_NETWORK_ERROR;
            }
            else
            {
                return eCUMULUS_STATUS.CUMULUS_OTP_ERROR;
            }
            
        }

        /// <summary>
        /// rslt starts as INTERNAL_ERROR and keeps that value if serializing or parsing throws. An
        /// empty reply maps to NETWORK_ERROR because PostJSON returns empty on any failure, and a
        /// parsed non-OK status maps to SERVER_ERROR.
        /// </summary>
        private static eCUMULUS_STATUS ActivateOTPSync(CumulusServer.ServerType st, ActivationRequest aRequest, ref UserCredentials uc)
        {
            eCUMULUS_STATUS rslt = eCUMULUS_STATUS.CUMULUS_INTERNAL_ERROR;

            try
            {
                string strJsonData = Newtonsoft.Json.JsonConvert.SerializeObject(aRequest);
                string strResponse = PostJSON(CumulusServer.GetActivateURL(st), strJsonData);
                if (!string.IsNullOrEmpty(strResponse))
                {
                    var activationRsp = Newtonsoft.Json.JsonConvert.DeserializeObject<ActivationResponse>(strResponse);

                    webStatus = activationRsp.status;
                    if (activationRsp.status.EStatus == WebStatus.StatusEnum.OK)
                    {
                        // Host stores the base URL of the server that accepted the OTP, which is
                        // one of the keys of CumulusServer.dict_URLServerType.
                        uc.Host         = CumulusServer.dict_ServerTypeURL[st];
                        uc.PartnerID    = activationRsp.partnerId;
                        uc.UserName     = activationRsp.userName;
                        uc.Password     = activationRsp.fw_user_password;
                        uc.AuthToken    = activationRsp.zAuthToken;
                        uc.ReAuthToken  = activationRsp.zReAuthToken;
                        // The device ID and name come from the request sent, not from the reply.
                        uc.DeviceID     = aRequest.deviceID;
                        uc.DeviceName   = aRequest.deviceName;

                        rslt = eCUMULUS_STATUS.CUMULUS_SUCCESS;
                    }
                    else
                    {
                        CommonDotNET.Logger.Warning("Cumulus Error: {0}", activationRsp.status.status_description);
                        rslt = eCUMULUS_STATUS.CUMULUS_SERVER_ERROR;
                    }
                }
                else
                {
                    CommonDotNET.Logger.Warning("ActivateOTP failed!");
                    rslt = eCUMULUS_STATUS.CUMULUS_NETWORK_ERROR;
                }
            }
            catch (Exception ex)
            {
                CommonDotNET.Logger.Warning("ActivateOTPSync exception: {0}", ex);
            }
            finally
            {
                CommonDotNET.Logger.Info("ActivateOTPSync returning: {0}", rslt);
            }

            return rslt;
        }

        /// <summary>
        /// No empty-reply or exception handling; refUC.Value must already hold an object, because
        /// its properties are set in place.
        /// </summary>
        private static async Task<eCUMULUS_STATUS> ActivateOTPAsync(CumulusServer.ServerType st, ActivationRequest aRequest, Ref<UserCredentials> refUC)
        {
            HttpContent strContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(aRequest), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(CumulusServer.GetActivateURL(st), strContent);
            var responseString = await response.Content.ReadAsStringAsync();

            var objRsp = Newtonsoft.Json.JsonConvert.DeserializeObject<ActivationResponse>(responseString);
            webStatus = objRsp.status;

            if (objRsp.status.EStatus == WebStatus.StatusEnum.OK)
            {
                refUC.Value.Host        = CumulusServer.dict_ServerTypeURL[st];
                refUC.Value.PartnerID   = objRsp.partnerId;
                refUC.Value.UserName    = objRsp.userName;
                refUC.Value.Password    = objRsp.fw_user_password;
                refUC.Value.AuthToken   = objRsp.zAuthToken;
                refUC.Value.ReAuthToken = objRsp.zReAuthToken;
                refUC.Value.DeviceID    = aRequest.deviceID;
                refUC.Value.DeviceName  = aRequest.deviceName;

                return eCUMULUS_STATUS.CUMULUS_SUCCESS;
            }
            else
            {
                CommonDotNET.Logger.Warning("Cumulus Error: {0}", objRsp.status.status_description);
                return eCUMULUS_STATUS.CUMULUS_SERVER_ERROR;
            }
        }

        private static void SetCommonActivationRequestFields(ActivationRequest ar)
        {
            // Identifies the device by the product's client ID and the machine name rather than by
            // anything the server assigns.
            ar.deviceID     = ProductInfo.ProductInfoStore.Instance.ClientID.ToString();
            ar.deviceName   = Environment.MachineName;

            Version version = System.Environment.OSVersion.Version;
            // Only three version parts are kept, so an OS version of 6.1.7601.65536 is sent as
            // "6.1.7601".
            ar.deviceOS     = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }


        /// <summary>
        /// Sends with no extra headers.
        /// </summary>
        private static string PostJSON(string url, string jsonData)
        {
            return PostJSON(url, jsonData, null);
        }

        /// <summary>
        /// WebClient.UploadData posts the UTF-8 bytes of jsonData and decodes the reply as UTF-8.
        /// WebClient throws on non-success HTTP codes, so those replies, like network errors, end
        /// up as an empty string, which callers treat as failure.
        /// </summary>
        private static string PostJSON(string url, string jsonData, Dictionary<string,string> dictHeaders)
        {
            string strResult = string.Empty;

            try
            {
                // A new WebClient per call, disposed by the using block, with the system proxy
                // settings applied.
                using (WebClient wc = new WebClient() { Proxy = WebRequest.GetSystemWebProxy() })
                {
                    if (dictHeaders != null)
                    {
                        foreach (var header in dictHeaders)
                        {
                            wc.Headers.Add(header.Key, header.Value);
                        }
                    }

                    var response = wc.UploadData(url, Encoding.UTF8.GetBytes(jsonData));
                    strResult    = Encoding.UTF8.GetString(response);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("PostJSON exception: {0}", ex);
            }
            finally
            {
                Logger.Info("PostJSON exiting returning " + strResult.Length + " characters");
            }

            return strResult;
        }

        #endregion
    }

    /// <summary>
    /// Builds endpoint URLs by joining a server's base URL with a fixed path.
    /// </summary>
    public class CumulusServer
    {
        // Cumulus URLs not including path
        public static Dictionary<ServerType, string> dict_ServerTypeURL = new Dictionary<ServerType, string>
        {
            { ServerType.PRODUCTION,            "https://cumulus.licensing.example" },
            { ServerType.STAGING,               "https://cumulus-stg.licensing.example" },
        };
        /// <summary>
        /// Reverse of dict_ServerTypeURL. Both maps must list the same servers, or a lookup from a
        /// stored Host will miss.
        /// </summary>
        public static Dictionary<string, ServerType> dict_URLServerType = new Dictionary<string, ServerType>
        {
            { "https://cumulus.licensing.example",             ServerType.PRODUCTION },
            { "https://cumulus-stg.licensing.example",         ServerType.STAGING    },
        };

        /// <summary>
        /// The values are used as keys of both maps; a type missing from dict_ServerTypeURL makes
        /// every Get…URL below throw KeyNotFoundException.
        /// </summary>
        public enum ServerType
        {
            PRODUCTION = 0,
            STAGING = 1,
        };

        private const string ACTIVATE_URL       = "/activate.php";
        private const string ACCESS_TOKEN_URL   = "/v1/getAccessToken.php";
        private const string GENERATE_KEY_URL   = "/api/zm/v1/generateKey.htm";
        private const string LICENSE_URL        = "/api/v1/getLicense.htm";
        private const string DELETE_DEVICE_URL  = "/api/v1/deleteDevice.htm";
        private const string POST_EVENT_URL     = "/api/v1/postclientevent.htm";

        private CumulusServer() { }

        public static string GetActivateURL(ServerType st)            { return dict_ServerTypeURL[st] + ACTIVATE_URL;       }
        public static string GetAccessTokenURL(ServerType st)         { return dict_ServerTypeURL[st] + ACCESS_TOKEN_URL;   }
        public static string GetGenerateKeyURL(ServerType st)         { return dict_ServerTypeURL[st] + GENERATE_KEY_URL;   }
        public static string GetLicenseURL(ServerType st)             { return dict_ServerTypeURL[st] + LICENSE_URL;        }
        public static string GetDeleteDeviceURL(ServerType st)        { return dict_ServerTypeURL[st] + DELETE_DEVICE_URL;  }
        public static string GetPostEventURL(ServerType st)           { return dict_ServerTypeURL[st] + POST_EVENT_URL;     }

    }
}
