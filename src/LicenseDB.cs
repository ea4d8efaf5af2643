/*
 * Keeps licensing settings in the "settings" table of a Datastore and copies them to and from the
 * shared CumulusStorage singleton. Read, which Initialize also runs, resets CumulusStorage and
 * loads stored values into it, or starts a trial through LicenseManager when no expiration date is
 * stored. Write goes the other way: it copies each CumulusStorage key that is present into the
 * table, then keeps only one of the first-failed-check or trial-start dates. Each property reads
 * or writes one named setting. The date properties convert between stored DateTime values and
 * protobuf Timestamps in UTC.
 */
using System;
using System.Linq;
using System.Security;
using CommonStore;
using Google.Protobuf.WellKnownTypes;
using MsgAPI_MgrSvc;

namespace ZANG_Licensing
{
    /// <summary>
    /// Each setting is addressed by SETTINGS_TABLE plus one of the name constants below. String
    /// settings read back as null when the row is absent.
    /// </summary>
    public class LicenseDB : Datastore
    {
        private const string HOST_DB_SETTING = "Host";
        private const string PARTNER_ID_DB_SETTING = "PartnerID";
        private const string DEVICE_ID_DB_SETTING = "DeviceID";
        private const string DEVICE_NAME_DB_SETTING = "DeviceName";
        private const string USERNAME_DB_SETTING = "Username";
        private const string PASSWORD_DB_SETTING = "Password";
        private const string AUTH_TOKEN_DB_SETTING = "AuthToken";
        private const string RE_AUTH_TOKEN_DB_SETTING = "ReAuthToken";
        private const string SKU_DB_SETTING = "SKU";
        private const string OTP_DB_SETTING = "OTP";
        private const string LICENSE_KEY_DB_SETTING = "LicenseKey";
        private const string LICENSE_STATE_DB_SETTING = "LicenseState";
        private const string EXPIRATION_DATE_DB_SETTING = "ExpirationDate";
        /// <summary>
        /// FirstFailedCheck is stored under the name "LastSuccessfulCheck". Changing this string
        /// would make the getter stop finding values already saved under the current name.
        /// </summary>
        private const string FIRST_FAILED_CHECK_DB_SETTING = "LastSuccessfulCheck";
        private const string TRIAL_START_DB_SETTING = "TrialStart";

        /// <summary>
        /// Every property in this class reads and writes this one table. It is protected so
        /// subclasses can address the same table.
        /// </summary>
        protected const string SETTINGS_TABLE = "settings";


        public LicenseDB() : base("ZANG_Licensing")
        {
        }

        /// <summary>
        /// Loads stored settings into CumulusStorage. Through Read, this can start a trial when no
        /// expiration date is stored yet.
        /// </summary>
        public void Initialize()
        {
            Read();
        }

        /// <summary>
        /// Copies CumulusStorage into the table, which is the reverse of Read. It throws if
        /// CumulusStorage has neither a first-failed-check date nor a trial-start date.
        /// </summary>
        public void Write()
        {
            // Each key is copied only when CumulusStorage has it. A setting missing there keeps
            // whatever the table already held and is not cleared.
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.HOST))
            {
                Host = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.HOST);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.PARTNER_ID))
            {
                PartnerID = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.PARTNER_ID);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.DEVICE_ID))
            {
                DeviceID = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.DEVICE_ID);
            }
            if (CumulusStorage.Instance.HasProperty(
                CumulusStorage.CumulusKeys.DEVICE_NAME))
            {
                DeviceName = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.DEVICE_NAME);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.USERNAME))
            {
                Username = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.USERNAME);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.PASSWORD))
            {
                Password = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.PASSWORD);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.AUTH_TOKEN))
            {
                AuthToken = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.AUTH_TOKEN);
            }
            if (CumulusStorage.Instance.HasProperty(
                CumulusStorage.CumulusKeys.RE_AUTH_TOKEN))
            {
                ReAuthToken = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.RE_AUTH_TOKEN);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.SKU))
            {
                SKU = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.SKU);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.OTP))
            {
                OTP = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.OTP);
            }
            if (CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.LICENSE_KEY))
            {
                LicenseKey = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.LICENSE_KEY);
            }
            if (CumulusStorage.Instance.HasProperty(
                CumulusStorage.CumulusKeys.LICENSE_STATE))
            {
                LicenseState = CumulusStorage.Instance.GetStringProperty(
                    CumulusStorage.CumulusKeys.LICENSE_STATE);
            }
            if (CumulusStorage.Instance.HasProperty(
                CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC))
            {
                DateTime date = CumulusStorage.Instance.GetDateTimeProperty(
                    CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC);
                // ToTimestamp throws unless the DateTime's Kind is Utc. SpecifyKind relabels the
                // kind without shifting the clock value, so the stored time is kept as is.
                ExpirationDate = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToTimestamp();
            }
            // The first-failed-check date takes precedence. If CumulusStorage holds both dates,
            // this subscription branch runs and the trial start is cleared.
            if (CumulusStorage.Instance.HasProperty(
                CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC))
            {
                DateTime date = CumulusStorage.Instance.GetDateTimeProperty(
                    CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC);
                FirstFailedCheck = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToTimestamp();
                // Assigning null stores a null DateTime. The TrialStart getter then returns the
                // empty Timestamp, which Read treats as not set.
                TrialStart = null; //have to clear out the other value.
                CommonDotNET.Logger.Info("Subscription: Wrote to DB");
                CommonDotNET.Logger.Info("\tUser Name: {0}", Username);
                CommonDotNET.Logger.Info("\tOTP: {0}", OTP);
                CommonDotNET.Logger.Info("\tLicense State: {0}", LicenseState);
                CommonDotNET.Logger.Info("\tExpiration Date: {0}", ExpirationDate);
                if (FirstFailedCheck != new Timestamp())
                {
                    CommonDotNET.Logger.Info("\tFirst Failed Check: {0}", FirstFailedCheck);
                }
            }
            else if (CumulusStorage.Instance.HasProperty(
                CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC))
            {
                // Trial branch: it is reached only when there is no first-failed-check date.
                // Clearing FirstFailedCheck below keeps the two dates mutually exclusive in the
                // table.
                DateTime date = CumulusStorage.Instance.GetDateTimeProperty(
                    CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC);
                TrialStart = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToTimestamp();
                FirstFailedCheck = null; //have to clear out the other value.
                CommonDotNET.Logger.Info("Trial: Wrote to DB");
                CommonDotNET.Logger.Info("\tTrial Start: {0}", TrialStart);
                CommonDotNET.Logger.Info("\tExpiration Date: {0}", ExpirationDate);
            }
            else
            {
                // All assignments earlier in this method have already been made when this throws.
                // Only the date pair and the log lines are skipped.
                ErrorLogger.Log("No subscription or trial start date in database!");
                // This should never happen!!!
                throw new Exception("No subscription or trial start date in database!");
            }
        }

        /// <summary>
        /// Rebuilds CumulusStorage from the table. What gets published depends on the stored
        /// expiration date and LicenseState: a trial publishes only dates, while a subscription
        /// also publishes credentials and tokens.
        /// </summary>
        public void Read()
        {
            // Reset runs before any SetProperty call, so it cannot undo the values copied below.
            CumulusStorage.Instance.Reset();

            // A default Timestamp has zero seconds and nanos, which is the Unix epoch. The date
            // getters return this value when the setting is missing.
            Timestamp emptyTimeStamp = new Timestamp(); //this is what protobuf returns if we have no value.

            // No stored expiration date sends control to the else branch, which activates a trial.
            // Any stored date publishes it and goes on to LicenseState.
            if (!emptyTimeStamp.Equals(ExpirationDate))
            {
                CumulusStorage.Instance.SetProperty(
                    CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC, ExpirationDate.ToDateTime());

                // An expiration date with a null or empty LicenseState is treated as corrupt and
                // throws. Nothing after the expiration date is published in that case.
                if (!string.IsNullOrEmpty(LicenseState))
                {
                    CumulusStorage.Instance.SetProperty(
                        CumulusStorage.CumulusKeys.LICENSE_STATE, LicenseState);
                    // Exact, case-sensitive comparison. Every other non-empty state, whatever its
                    // text, is handled as a subscription.
                    if ("TRIAL" == LicenseState)
                    {
                        // In the trial case only the dates are published. Host, credentials,
                        // tokens, SKU, OTP and the license key stay out of CumulusStorage.
                        if (!emptyTimeStamp.Equals(TrialStart))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC, TrialStart.ToDateTime());
                        }
                        CommonDotNET.Logger.Info("Trial: Read from DB");
                        CommonDotNET.Logger.Info("\tTrial Start: {0}", TrialStart);
                        CommonDotNET.Logger.Info("\tExpiration Date: {0}", ExpirationDate);
                    }
                    else
                    {
                        // Each string is skipped when null or empty, so an empty string stored in
                        // the table never reaches CumulusStorage.
                        if (!string.IsNullOrEmpty(Host))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.HOST, Host);
                        }
                        if (!string.IsNullOrEmpty(PartnerID))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.PARTNER_ID, PartnerID);
                        }
                        if (!string.IsNullOrEmpty(DeviceID))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.DEVICE_ID, DeviceID);
                        }
                        if (!string.IsNullOrEmpty(DeviceName))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.DEVICE_NAME, DeviceName);
                        }
                        if (!string.IsNullOrEmpty(Username))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.USERNAME, Username);
                        }
                        if (!string.IsNullOrEmpty(Password))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.PASSWORD, Password);
                        }
                        if (!string.IsNullOrEmpty(AuthToken))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.AUTH_TOKEN, AuthToken);
                        }
                        if (!string.IsNullOrEmpty(ReAuthToken))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.RE_AUTH_TOKEN, ReAuthToken);
                        }
                        if (!string.IsNullOrEmpty(SKU))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.SKU, SKU);
                        }
                        if (!string.IsNullOrEmpty(OTP))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.OTP, OTP);
                        }
                        if (!string.IsNullOrEmpty(LicenseKey))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.LICENSE_KEY, LicenseKey);
                        }
                        // An empty FirstFailedCheck is left unset in CumulusStorage. Write uses
                        // that key's presence to pick its subscription branch.
                        if (!emptyTimeStamp.Equals(FirstFailedCheck))
                        {
                            CumulusStorage.Instance.SetProperty(
                                CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC,
                                FirstFailedCheck.ToDateTime());
                        }
                        CommonDotNET.Logger.Info("Subscription: Read from DB");
                        CommonDotNET.Logger.Info("\tUser Name: {0}", Username);
                        CommonDotNET.Logger.Info("\tOTP: {0}", OTP);
                        CommonDotNET.Logger.Info("\tLicense State: {0}", LicenseState);
                        CommonDotNET.Logger.Info("\tExpiration Date: {0}", ExpirationDate);
                        if (!emptyTimeStamp.Equals(FirstFailedCheck))
                        {
                            CommonDotNET.Logger.Info("\tFirst Failed Check: {0}", FirstFailedCheck);
                        }
                    }
                }
                else
                {
                    throw new Exception("Neither trial or subscription with an expiration date!");
                }
            }
            else
            {
                // CumulusStorage has just been reset and holds nothing from the table at this
                // point.
                CommonDotNET.Logger.Info("Starting Trial!");
                LicenseManager.ActivateTrial();
            }
        }

        #region PartnerID

        /// <summary>
        /// PartnerID is needed for authentication
        /// </summary>
        public string PartnerID
        {
            get
            {
                // Returns null when the table has no PartnerID row. The other string properties
                // follow the same pattern with their own setting names.
                return Get(SETTINGS_TABLE, PARTNER_ID_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, PARTNER_ID_DB_SETTING, value);
            }
        }

        #endregion

        #region Host

        /// <summary>
        /// Host is needed for authentication
        /// </summary>
        public string Host
        {
            get
            {
                return Get(SETTINGS_TABLE, HOST_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, HOST_DB_SETTING, value);
            }
        }

        #endregion

        #region DeviceID

        /// <summary>
        /// DeviceID is needed for authentication
        /// </summary>
        public string DeviceID
        {
            get
            {
                return Get(SETTINGS_TABLE, DEVICE_ID_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, DEVICE_ID_DB_SETTING, value);
            }
        }

        #endregion

        #region DeviceName

        /// <summary>
        /// DeviceName is needed for authentication
        /// </summary>
        public string DeviceName
        {
            get
            {
                return Get(SETTINGS_TABLE, DEVICE_NAME_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, DEVICE_NAME_DB_SETTING, value);
            }
        }

        #endregion

        #region Username

        /// <summary>
        /// Username for authentication
        /// </summary>
        public string Username
        {
            get
            {
                return Get(SETTINGS_TABLE, USERNAME_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, USERNAME_DB_SETTING, value);
            }
        }

        #endregion

        #region Password

        /// <summary>
        /// Password for authentication
        /// </summary>
        public string Password
        {
            get
            {
                return Get(SETTINGS_TABLE, PASSWORD_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, PASSWORD_DB_SETTING, value);
            }
        }

        #endregion

        #region AuthToken

        /// <summary>
        /// Authentication token
        /// </summary>
        public string AuthToken
        {
            get
            {
                return Get(SETTINGS_TABLE, AUTH_TOKEN_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, AUTH_TOKEN_DB_SETTING, value);
            }
        }

        #endregion

        #region ReAuthToken

        /// <summary>
        /// Re-authentication token
        /// </summary>
        public string ReAuthToken
        {
            get
            {
                return Get(SETTINGS_TABLE, RE_AUTH_TOKEN_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, RE_AUTH_TOKEN_DB_SETTING, value);
            }
        }

        #endregion

        #region SKU

        /// <summary>
        /// SKU of the license
        /// </summary>
        public string SKU
        {
            get
            {
                return Get(SETTINGS_TABLE, SKU_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, SKU_DB_SETTING, value);
            }
        }

        #endregion

        #region OTP

        /// <summary>
        /// OTP of the license
        /// </summary>
        public string OTP
        {
            get
            {
                return Get(SETTINGS_TABLE, OTP_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, OTP_DB_SETTING, value);
            }
        }

        #endregion

        #region LicenseKey

        /// <summary>
        /// Key value of the license: Subscriptions or Trials
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return Get(SETTINGS_TABLE, LICENSE_KEY_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, LICENSE_KEY_DB_SETTING, value);
            }
        }

        #endregion

        #region LicenseState

        /// <summary>
        /// State of the license: Subscriptions or Trials
        /// </summary>
        public string LicenseState
        {
            get
            {
                return Get(SETTINGS_TABLE, LICENSE_STATE_DB_SETTING, null);
            }
            set
            {
                Set(SETTINGS_TABLE, LICENSE_STATE_DB_SETTING, value);
            }
        }

        #endregion

        #region ExpirationDate

        /// <summary>
        /// Date the subscription or grace period expires
        /// </summary>
        public Timestamp ExpirationDate
        {
            get
            {
                // Get falls back to NullDate when the setting is missing. That path returns the
                // empty Timestamp, so a date stored as exactly the Unix epoch also reads as
                // absent.
                DateTime? strValue = Get(SETTINGS_TABLE, EXPIRATION_DATE_DB_SETTING, NullDate);
                if (strValue.HasValue)
                {
                    return DateTime.SpecifyKind(strValue.Value, DateTimeKind.Utc).ToTimestamp();
                }
                return new Timestamp();   // default the date if we can't parse it
            }
            set
            {
                // Null clears the setting by storing a null DateTime. Otherwise ToDateTime yields
                // a UTC DateTime, which the getter relabels as UTC on the way back.
                Set(SETTINGS_TABLE, EXPIRATION_DATE_DB_SETTING, null != value ? value.ToDateTime() : (DateTime?)null);
            }
        }

        #endregion

        #region FirstFailedCheck

        /// <summary>
        /// First time the license subscription failed, so we can block after a grace period
        /// </summary>
        public Timestamp FirstFailedCheck
        {
            get
            {
                // Same conversion as ExpirationDate. Write and Read rely on an empty result here
                // to mean no failed check has been recorded.
                DateTime? strValue = Get(SETTINGS_TABLE, FIRST_FAILED_CHECK_DB_SETTING, NullDate);
                if (strValue.HasValue)
                {
                    return DateTime.SpecifyKind(strValue.Value, DateTimeKind.Utc).ToTimestamp();
                }
                return new Timestamp();   // default the date if we can't parse it
            }
            set
            {
                Set(SETTINGS_TABLE, FIRST_FAILED_CHECK_DB_SETTING, value != null ? value.ToDateTime() : (DateTime?)null);
            }
        }

        #endregion

        #region TrialStart

        /// <summary>
        /// First time the trial was created, so we can determine trial days remaining
        /// </summary>
        public Timestamp TrialStart
        {
            get
            {
                // An empty result here makes Read skip publishing TRIAL_START_DATE_UTC for a trial
                // license.
                DateTime? strValue = Get(SETTINGS_TABLE, TRIAL_START_DB_SETTING, NullDate);
                if (strValue.HasValue)
                {
                    return DateTime.SpecifyKind(strValue.Value, DateTimeKind.Utc).ToTimestamp();
                }
                return new Timestamp();   // default the date if we can't parse it
            }
            set
            {
                Set(SETTINGS_TABLE, TRIAL_START_DB_SETTING, value != null ? value.ToDateTime() : (DateTime?)null);
            }
        }

        #endregion

        /// <summary>
        /// Nothing is cached, so there is nothing to reset.
        /// </summary>
        protected override void ResetCache(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A get-only auto-property that is never assigned in this class, so it reads false.
        /// </summary>
        protected override bool DoesCache
        {
            get;
        }
    }
}
