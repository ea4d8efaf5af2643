/*
 * Keeps the locally stored license in step with the Cumulus server. It activates with an OTP,
 * stores the returned credentials and license fields in CumulusStorage, and on each check fetches
 * the license, falling back from the auth token to the reauth token to a fresh token. Any
 * non-VALID result goes through ProcessNonValidLicenseState. That method records the first failed
 * check and moves the stored state between INVALID, GRACE and EXPIRED. A GRACE state still counts
 * as valid. _db stays null until Initialize runs, and until then every _db?.Write() is skipped
 * while storage changes still happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonDotNET;
using UI;
using ProductInfo;
using CommonStore;
using SBACipolla;

using MsgAPI_MgrSvc;
using System.ComponentModel;
using ZANGAPI;
using Google.Protobuf;

namespace ZANG_Licensing
{
	public static class LicenseManager
	{
		//Accessors
        private static LicensingRegistry _Registry = null;
        /// <summary>
        /// The registry object is created on first access and kept for the whole process.
        /// ActivateEmbeddedOTP reads the OTP from it, and CheckLicenseSync and PostFeedbackEvent
        /// write through it.
        /// </summary>
        private static LicensingRegistry LM_Registry
        {
            get
            {
                if (null == _Registry)
                    _Registry = new LicensingRegistry();

                return _Registry;
            }
        }

        /// <summary>
        /// This field stays null until Initialize. Every use is null-conditional, so calls made
        /// earlier skip the database instead of throwing.
        /// </summary>
        private static LicenseDB _db;

        /// <summary>
        /// Initialize the License Database System
        /// </summary>
        public static void Initialize()
		{
			// Repeated calls keep the same instance but run its Initialize again each time.
			if (_db == null)
			{
				_db = new LicenseDB();
			}
			_db?.Initialize();
		}

        /// <summary>
        /// Writes the License Database
        /// </summary>
		public static void Cleanup()
		{
			_db?.Write();
		}

        /// <summary>
        /// Clears CumulusStorage + DB Information
        /// </summary>
        public static void Reset()
        {
            CumulusStorage.Instance.Reset();
            _db?.Write();
        }

        /// <summary>
        /// Activate Embedded OTP Token from Registry
        /// </summary>
        public static bool ActivateEmbeddedOTP()
        {
            // Only the exact "VALID" string stops the attempt. When _db is null the check is
            // skipped and activation is tried anyway.
            if (_db != null)
            {
                var licenseState = _db.LicenseState;
                if (licenseState == "VALID")
                {
                    return false;
                }
            }

            // An empty or missing registry OTP returns false without calling Activate. The &&
            // short-circuits, so no server request is made.
            String otp = LM_Registry.OTP;
            if (!string.IsNullOrEmpty(otp) &&
				MgrSvc.eCUMULUS_STATUS.eCUMULUS_STATUS_OK == Activate(otp))
            {
                Logger.Info(@"Successfully activated embedded OTP");
                return true;
            }

            Logger.Info(@"Didn't activate embedded OTP");
            return false;
        }

        /// <summary>
        /// Activate a 30 day trial
        /// </summary>
        public static void ActivateTrial()
        {
            ActivateTrial(DateTime.UtcNow);
        }

        /// <summary>
        /// Activate a 30 day trial from a given date
        /// </summary>
        /// <param name="date"></param>
        public static void ActivateTrial(DateTime date)
        {
            // MarkGoodCheck and MarkFailedCheck both set this key, and MarkGoodCheck writes
            // DateTime.MinValue instead of removing it. So any earlier subscription check makes
            // this guard throw.
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC))
            {
                MsgAPI_MgrSvc.ErrorLogger.Log("Attempting to Activate Trial from a Subscription - This shouldn't happen!");
                throw new Exception("Attempting to Activate Trial from a Subscription - This shouldn't happen!");
            }

            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC, date);
            // The trial ends exactly 30 days after the given instant, time of day included. For
            // example, a start at 14:00 UTC expires at 14:00 UTC thirty days later.
            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC, date.AddDays(30));
            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.LICENSE_STATE, "TRIAL");

            _db?.Write();

            TelemetryAPI.PublishLicensing("StartedTrial");
        }

        /// <summary>
        /// Activate a subscription
        /// </summary>
        public static void ActivateSubscription(DateTime dExpirationDate)
        {
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC))
            {
                Logger.Info("Activating Subscription from Trial");
                // The trial start entry is removed before the expiration is overwritten, so trial
                // and subscription data do not remain side by side.
                CumulusStorage.Instance.DeleteTrialStartEntry();
            }

            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC, dExpirationDate);
            // This resets the first-failed marker, so the grace period for this subscription
            // counts from its next failure rather than from an older one.
            MarkGoodCheck();

            _db?.Write();
        }

        /// <summary>
        /// Used To Mark A Good Check... Clears 'First Failed Check Date'
        /// ... Used to check validity of current license in "Grace Period"
        /// </summary>
        public static void MarkGoodCheck()
        {
            // DateTime.MinValue serves as the "no failure recorded" value.
            // ProcessNonValidLicenseState compares the stored date with new DateTime() to detect
            // it.
            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC, new DateTime());
        }

        public static void MarkGoodCheck(DateTime date)
        {
            MarkGoodCheck();
        }

        /// <summary>
        /// Mark a failed license check 
        /// </summary>
        public static void MarkFailedCheck()
        {
            MarkFailedCheck(DateTime.UtcNow);
        }

        public static void MarkFailedCheck(DateTime date)
        {
            // This overwrites the first-failed date unconditionally. ProcessNonValidLicenseState,
            // by contrast, only stamps it when no failure is recorded.
            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC, date);
        }


        /// <summary>
        /// Stores user credentials in Cumulus Storage
        /// </summary>
        /// <param name="uc"></param>
        public static void SetCredentials(UserCredentials uc)
        {
            // All eight fields are required. If any one is null or empty, the method logs, throws
            // ArgumentException and stores nothing, so partial credentials never reach storage. A
            // null uc throws NullReferenceException instead.
            if (string.IsNullOrEmpty(uc.DeviceID)   ||
                string.IsNullOrEmpty(uc.DeviceName) ||
                string.IsNullOrEmpty(uc.Host)       ||
                string.IsNullOrEmpty(uc.PartnerID)  ||
                string.IsNullOrEmpty(uc.Password)   ||
                string.IsNullOrEmpty(uc.UserName)   ||
                string.IsNullOrEmpty(uc.AuthToken)  ||
                string.IsNullOrEmpty(uc.ReAuthToken)  )
            {
                ErrorLogger.Log("Cannot store empty values");
                throw new ArgumentException("Cannot store empty values");
            }

            // All eight keys are written through a single SetProperties call rather than eight
            // separate sets.
            CumulusStorage.Instance.SetProperties(new Dictionary<CumulusStorage.CumulusKeys, object>()
            {
                { CumulusStorage.CumulusKeys.DEVICE_ID,   uc.DeviceID   },
                { CumulusStorage.CumulusKeys.DEVICE_NAME, uc.DeviceName },
                { CumulusStorage.CumulusKeys.HOST,        uc.Host       },
                { CumulusStorage.CumulusKeys.PARTNER_ID,  uc.PartnerID  },
                { CumulusStorage.CumulusKeys.PASSWORD,    uc.Password   },
                { CumulusStorage.CumulusKeys.USERNAME,    uc.UserName   },
                { CumulusStorage.CumulusKeys.AUTH_TOKEN,  uc.AuthToken  },
                { CumulusStorage.CumulusKeys.RE_AUTH_TOKEN,  uc.ReAuthToken  }
            });
        }




        /// <summary>
        /// Return user credentials stored in Cumulus storage... or NULL if not available
        /// </summary>
        /// <returns></returns>
        public static UserCredentials GetCredentials()
        {
            // The presence of USERNAME is treated as the sign of an activated install. Callers
            // such as CheckLicenseSync and GetLicenseInfo take a null return as trial mode.
            if (!CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.USERNAME))
                return null;

			return new UserCredentials()
			{
				Host      = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.HOST),
				PartnerID = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.PARTNER_ID),
				DeviceID  = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.DEVICE_ID),
				DeviceName= CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.DEVICE_NAME),
				UserName  = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.USERNAME),
				Password  = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.PASSWORD),
				AuthToken = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.AUTH_TOKEN),
				ReAuthToken = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.RE_AUTH_TOKEN),
            };
		}


        public static void SetLicense(License l)
        {
            // An expiration equal to DateTime.MinValue counts as empty, so a License built with
            // the default constructor arguments is rejected here.
            if (string.IsNullOrEmpty(l.sku) ||
                string.IsNullOrEmpty(l.licenseKey) ||
                string.IsNullOrEmpty(l.licenseState) ||
                (new DateTime()).Equals(l.expirationDate))
            {
                ErrorLogger.Log("Cannot store empty values");
                throw new ArgumentException("Cannot store empty values");
            }


            CumulusStorage.Instance.SetProperties(new Dictionary<CumulusStorage.CumulusKeys, object>()
            {
                { CumulusStorage.CumulusKeys.SKU, l.sku },
                { CumulusStorage.CumulusKeys.LICENSE_KEY, l.licenseKey },
                { CumulusStorage.CumulusKeys.LICENSE_STATE, l.licenseState },
                { CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC, l.expirationDate },
            });
        }



        public static License GetLicense()
        {
            // ActivateTrial also writes EXPIRATION_DATE_UTC, so a non-null result does not by
            // itself show a subscription license.
            if (!CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC))
                return null;


            return new License(
                CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.SKU),
                CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.LICENSE_KEY),
                CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.LICENSE_STATE),
                CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC)
                );
        }


        /// <summary>
        ///    Returns a status code from CumulusStatus on Activation
        /// </summary>
        /// <param name="otp"></param>
        /// <returns></returns>
        public static MgrSvc.eCUMULUS_STATUS Activate(string otp, string email = "")
        {
            var uc = new UserCredentials();

            MgrSvc.eCUMULUS_STATUS status = MgrSvc.eCUMULUS_STATUS.eCUMULUS_STATUS_NONE;
            // The partner ID picks the activation call. RALVIRIX and SOURCE share ActivateOTPSync,
            // and RETAIL also passes the email. Any other ID fails with SOMETHING_WRONG without
            // contacting the server.
            switch(ProductInfoStore.Instance.PartnerID)
            {
                case ProductInfoUtils.PARTNER_IDS.RALVIRIX:
                case ProductInfoUtils.PARTNER_IDS.SOURCE:
                    status = CumulusAPI.ActivateOTPSync(otp, ref uc);
                    break;
                case ProductInfoUtils.PARTNER_IDS.RETAIL:
                    status = CumulusAPI.ActivateRetailOTP(otp, email, ref uc);
                    break;
                default:
                    Logger.Warning($"Invalid PartnerID: {ProductInfoStore.Instance.PartnerID}!");
                    status = MgrSvc.eCUMULUS_STATUS.eCUMULUS_STATUS_SOMETHING_WRONG;
                    break;
            }

            // On failure the server status is returned unchanged, after telemetry, and nothing is
            // written to storage.
            if (MgrSvc.eCUMULUS_STATUS.eCUMULUS_STATUS_OK != status)
            {
                Logger.Warning("CumulusStatus was NOT OK");
				TelemetryAPI.PublishLicensing("FailedActivation");
				return status;
            }

            // uc is passed by ref, so the activation call may replace it, including with null.
            if (null == uc)
            {
                ErrorLogger.Log("CumulusStatus returned result, but no user credentials. Should not happen.");
				TelemetryAPI.PublishLicensing("FailedActivation");
				return MgrSvc.eCUMULUS_STATUS.eCUMULUS_STATUS_SOMETHING_WRONG;
            }

            // Credentials must be stored before CheckLicenseSync, because that method reads them
            // back through GetCredentials and would otherwise take the trial branch. The check's
            // result is not used, so Activate returns OK even if the check then reports the
            // license as expired.
            SetCredentials(uc);
            CheckLicenseSync();
            CumulusStorage.Instance.SetProperty(CumulusStorage.CumulusKeys.OTP, otp);

			TelemetryAPI.PublishLicensing("SuccessfulActivation");
            _db?.Write();

            return MgrSvc.eCUMULUS_STATUS.eCUMULUS_STATUS_OK;
        }



        /// <summary>
        /// Returns an update of the license state from Cumulus Server
        /// </summary>
        public static MgrSvc.eLICENSE_STATE CheckLicenseSync()
        {
			TelemetryAPI.PublishLicensing("CheckStarted");

			MgrSvc.eLICENSE_STATE licenseValidity = MgrSvc.eLICENSE_STATE.eLICENSE_STATE_NONE;

            var uc = GetCredentials();

            // If the uc is null, probably the user is not activated
            // in that case we need to check the trial
            if (null == uc)
            {
                // Without stored credentials, validity depends only on GraceCalculator's trial
                // test, and no server call is made.
                licenseValidity = GraceCalculator.IsTrialActive()
                    ? MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID
                    : MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_EXPIRED;

				if(MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID == licenseValidity)
				{
					TelemetryAPI.PublishLicensing("TrialValid");
				}
				else if(MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_EXPIRED == licenseValidity)
				{
					TelemetryAPI.PublishLicensing("TrialExpired");
				}
            }
            else
            {
				bool valid = false;

                // The stored host string is mapped through CumulusServer's table; a host missing
                // from that table throws KeyNotFoundException here.
                var host = CumulusServer.dict_URLServerType[uc.Host];

                // First we Call GetLicenseSync with AccessToken
                var lcns = CumulusAPI.GetLicenseSync(uc.AuthToken, uc.DeviceID, host);

                // If the License is null, we should try ReAuthenticating and getting a License
                if (null == lcns)
                {
                    Logger.Info("Trying ReAuthToken!");
                    lcns = CumulusAPI.GetLicenseSync(uc.ReAuthToken, uc.DeviceID, host);

                    // This means we failed to re-authenticate and need to get a new token
                    if (null == lcns)
                    {
                        Logger.Info("Getting new Token!");
                        // The token obtained from the stored user name and password is used only
                        // for this one request and is not written back to storage.
                        var newToken = CumulusAPI.GetAccessTokenSync(uc.UserName, uc.Password, host);
                        lcns = CumulusAPI.GetLicenseSync(newToken, uc.DeviceID, host);
                    }
                }

                if (null == lcns)
                {
                    // We couldn't load the License Information
                    Logger.Warning("GetLicense failed! WebStatus = {0}, Description = {1}", CumulusAPI.LastWebStatus.status, CumulusAPI.LastWebStatus.status_description);
                    // A failed fetch is handled as an "INVALID" server state. Afterwards the
                    // stored state decides validity, and only GRACE counts as valid.
                    ProcessNonValidLicenseState("INVALID");

                    // We are in grace period if the License State was set to "GRACE"
                    if(CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.LICENSE_STATE) == "GRACE")
					{
						valid = true;
					}
                }
                else if (lcns.licenseState == "VALID")
                {
					// The first-failed marker is reset before the license is stored. SetLicense
					// throws ArgumentException if the server license has an empty SKU, key, state
					// or expiration.
					MarkGoodCheck();
					SetLicense(lcns);
					valid = true;

                    Logger.Info("License State is VALID!");

					TelemetryAPI.PublishLicensing("ValidLicense");
                }
                else
                {
                    Logger.Warning("License State not Valid! State = {0}", lcns.licenseState);
                    ProcessNonValidLicenseState(lcns.licenseState);

                    // We are in grace period in this case
                    if (CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.LICENSE_STATE) == "GRACE")
					{
						valid = true;
					}
                }
           
                // On the credential path the only results are VALID and EXPIRED. A stored GRACE
                // state is reported as VALID.
                licenseValidity = valid ? MgrSvc.eLICENSE_STATE.eLICENSE_STATE_VALID : MgrSvc.eLICENSE_STATE.eLICENSE_STATE_EXPIRED;
            }


            // The database is written before the registry's day count is updated, and it is
            // written on both the trial and the credential paths.
            _db?.Write();

			// Update Registry to current valid state
			switch(licenseValidity)
			{
				case MgrSvc.eLICENSE_STATE.eLICENSE_STATE_NONE:
				case MgrSvc.eLICENSE_STATE.eLICENSE_STATE_EXPIRED:
                case MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_EXPIRED:
					LM_Registry.LicenseDaysRemaining = 0;
					break;

				case MgrSvc.eLICENSE_STATE.eLICENSE_STATE_VALID:
					var t = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC) - DateTime.UtcNow;
					// One day is added before the cast truncates toward zero. With 2.3 days left,
					// 3.3 becomes 3; with 0.4 days left, 1.4 becomes 1. At 1.5 days past expiry,
					// -0.5 becomes 0. At 3 days past, the result is -2 and is clamped to 0.
					int daysRemaining = (int)(t.TotalDays + 1);
                    if (daysRemaining < 0)
                    {
                        Logger.Warning("Negative days left, clamping to 0!");
                        daysRemaining = 0;
                    }

					LM_Registry.LicenseDaysRemaining = daysRemaining;
					break;

				case MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID:
					// The trial count gets the same +1 as the subscription count, so the day the
					// trial ends still shows as one day remaining.
					LM_Registry.LicenseDaysRemaining =  GraceCalculator.TrialDaysLeft() + 1;
					break;

				// For any other state the registry keeps its previous value.
				default:
					Logger.Warning("Unexpected license state!");
					break;
			}


			return licenseValidity;
        }


        /// <summary>
        /// Unlike CheckLicenseSync, this sends only the stored auth token, with no fallback to the
        /// reauth token or a fresh token. Success depends solely on the status from that one call.
        /// </summary>
        public static bool DeleteDeviceSync()
        {
            var uc = GetCredentials();
            if (null == uc    ||
				string.IsNullOrEmpty(uc.UserName) ||
				string.IsNullOrEmpty(uc.Password) ||
				string.IsNullOrEmpty(uc.DeviceID))
            {
                Logger.Warning("Insufficient information to delete device!");
                return false;
            }

            var host = CumulusServer.dict_URLServerType[uc.Host];
            CumulusAPI.DeleteDeviceSync(uc.AuthToken, uc.DeviceID, host);

            // EStatus looks the status code up in WebStatus's table and throws for any code the
            // table does not contain.
            if (CumulusAPI.LastWebStatus.EStatus != WebStatus.StatusEnum.OK)
            {
                Logger.Warning("DeleteDevice() failed: {0}", CumulusAPI.LastWebStatus.status_description);
                return false;
            }

            return true;
        }



        public static bool PostEvent(SBACipolla.IncidentStatus incident)
        {
            var uc = GetCredentials();
            if (!CheckCredentials(uc))
				return false;

			var host = CumulusServer.dict_URLServerType[uc.Host];
            // A fresh access token is fetched from the stored user name and password for every
            // post. True is returned once the call returns, whatever the server's status.
            CumulusAPI.PostEvent(CumulusAPI.GetAccessTokenSync(uc.UserName, uc.Password, host), uc.DeviceID, incident, host);
			return true;
        }


        /// <summary>
        ///    Post Feedback Event to the Cumulus Server
        /// </summary>
        public static bool PostFeedbackEvent(SurveyResponse response)
        {
            var uc = GetCredentials();
            if (!CheckCredentials(uc))
                return false;

            var host = CumulusServer.dict_URLServerType[uc.Host];
            CumulusAPI.PostFeedbackEvent(CumulusAPI.GetAccessTokenSync(uc.UserName, uc.Password, host), uc.DeviceID, response, host);


            // The feedback flag is set after the post returns, without checking the server's
            // status.
            LM_Registry.FeedbackSent = 1;

            return true;
        }

        private static bool CheckCredentials(UserCredentials uc)
        {
            // Host is checked here as well, so the dictionary lookups in PostEvent and
            // PostFeedbackEvent never receive an empty key.
            if (null == uc ||
                string.IsNullOrEmpty(uc.UserName) ||
                string.IsNullOrEmpty(uc.Password) ||
                string.IsNullOrEmpty(uc.DeviceID) ||
                string.IsNullOrEmpty(uc.Host))
            {
                Logger.Warning("Insufficient information to post event!");
                return false;
            }

            return true;
        }

		/// <summary>
		/// This builds a snapshot from local storage without contacting the server. Its state comes
		/// from GraceCalculator, not from the stored LICENSE_STATE string, so it can differ from
		/// the last CheckLicenseSync result.
		/// </summary>
		public static LicenseInfo GetLicenseInfo()
		{
			MgrSvc.eLICENSE_STATE licenseState = MgrSvc.eLICENSE_STATE.eLICENSE_STATE_NONE;
			var uc = GetCredentials();
			if(null == uc)
			{
				Logger.Info("UserCredential is empty! Must be a trial!");
				if(GraceCalculator.IsTrialActive())
				{
					licenseState = MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID;
				}
				else
				{
					licenseState = MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_EXPIRED;
				}

				// In trial mode every account field is empty and only the expiration date, state
				// and trial days come from storage.
				return new LicenseInfo()
				{
					UserName = string.Empty, 
					DeviceId = string.Empty, 
					DeviceName = string.Empty, 
					Host = string.Empty,
					PartnerId = string.Empty,
					LicenseKey = string.Empty,
					ExpirationDateUTC = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC),
					Sku = string.Empty, 
					OTP = string.Empty, 
					State = licenseState, 
					TrialDaysLeft = (licenseState == MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID) ? GraceCalculator.TrialDaysLeft() : 0, 
				};
			}

			var l = GetLicense();
			// Stored credentials without a stored expiration date count as corrupt state, so this
			// throws rather than returning partial information.
			if(null == l)
			{
				Logger.Warning("License is empty, something is wrong!");
				throw new Exception("License is empty, something is wrong!");
			}

			if(GraceCalculator.IsSubscriptionValid())
			{
				licenseState = MgrSvc.eLICENSE_STATE.eLICENSE_STATE_VALID;
			}
			else
			{
				licenseState = MgrSvc.eLICENSE_STATE.eLICENSE_STATE_EXPIRED;
			}

			// On this path the state is VALID or EXPIRED, so TrialDaysLeft is always 0.
			return new LicenseInfo()
			{
				UserName = uc.UserName,
				DeviceId = uc.DeviceID, 
				DeviceName = uc.DeviceName, 
				Host = uc.Host,
				PartnerId = uc.PartnerID, 
				LicenseKey = l.licenseKey,
				ExpirationDateUTC = l.expirationDate,
				Sku = l.sku, 
				OTP = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.OTP), 
				State = licenseState, 
				TrialDaysLeft = (licenseState == MgrSvc.eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID) ? GraceCalculator.TrialDaysLeft() : 0, 
			};
		}

        /// <summary>
        /// This applies a non-VALID server state to the stored state. It always stamps the first
        /// failure if none is recorded. EXPIRED is stored as EXPIRED, INVALID replaces only VALID,
        /// and INVALID or GRACE then go through the grace test. Any other state only stamps the
        /// failure date.
        /// </summary>
        private static void ProcessNonValidLicenseState(string NewLicenseState)
        {
            string cur = CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.LICENSE_STATE);

            DateTime dFirstFailedUTC = new DateTime();

            var firstFail = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC);
            // Only the first failure is stamped, and later failures keep that date, so the grace
            // window runs from when checks first started failing.
            if (dFirstFailedUTC.Equals(firstFail))
            {
                CumulusStorage.Instance.UpdateProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC, DateTime.UtcNow);
            }

            // Anyway we don't come back to VALID Mode from EXPIRED Mode
            if ("EXPIRED" == NewLicenseState)
            {
                // ExpiredLicense is published on every call with EXPIRED, while StateChanged is
                // published only when the stored state actually changes.
                if ("EXPIRED" != cur)
                {
                    Logger.Info("License State updating to EXPIRED!");
                    CumulusStorage.Instance.UpdateProperty(CumulusStorage.CumulusKeys.LICENSE_STATE, "EXPIRED");

					TelemetryAPI.PublishLicensing("StateChanged");
                }

				TelemetryAPI.PublishLicensing("ExpiredLicense");
            }

            // We don't come back to VALID mode from INVALID MODE
            if ("INVALID" == NewLicenseState)
            {
                // Only a stored VALID is demoted to INVALID. GRACE or EXPIRED is left unchanged by
                // this step.
                if ("VALID" == cur)
                {
                    Logger.Info("License State updating to INVALID!");
                    CumulusStorage.Instance.UpdateProperty(CumulusStorage.CumulusKeys.LICENSE_STATE, "INVALID");

					TelemetryAPI.PublishLicensing("StateChanged");
					TelemetryAPI.PublishLicensing("InvalidLicense");
                }
            }



            // cur still holds the state read at the start. So when the stored state was VALID and
            // an INVALID arrives inside the grace period, the state is set to INVALID and then to
            // GRACE in the same call, and StateChanged is published twice.
            if ("INVALID" == NewLicenseState || "GRACE" == NewLicenseState)
            {
                DateTime dFirstFailed = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC);
                // The first failure plus 15 days is used here only in the log message and as the
                // expiration stored when grace ends. Whether grace still applies is decided by
                // GraceCalculator.
                var dFinalGraceDate = dFirstFailed.AddDays(15);

                if (GraceCalculator.IsInGracePeriod())
                {
                    Logger.Info("In grace period until {0}!", dFinalGraceDate);

                    if ("GRACE" != cur)
                    {
                        Logger.Info("License State updating to GRACE!");
                        CumulusStorage.Instance.UpdateProperty(CumulusStorage.CumulusKeys.LICENSE_STATE, "GRACE");

						TelemetryAPI.PublishLicensing("StateChanged");
                    }

                    TelemetryAPI.PublishLicensing("InGracePeriod");
                }
                // End of Grace Period
                else
                {
                    if ("EXPIRED" != cur)
                    {
                        Logger.Warning("License State past GRACE, now EXPIRED");

                        CumulusStorage.Instance.UpdateProperty(CumulusStorage.CumulusKeys.LICENSE_STATE, "EXPIRED");
                        // Once grace is over, the stored expiration becomes the end-of-grace date
                        // computed above, replacing the server's original date.
                        CumulusStorage.Instance.UpdateProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC, dFinalGraceDate);

						TelemetryAPI.PublishLicensing("StateChanged");
                    }

					TelemetryAPI.PublishLicensing("ExpiredLicense");
                }
            }
        }

    }


}
