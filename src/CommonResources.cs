/*
 * Holds the shared constants of the licensing code: period lengths in days, license state strings,
 * telemetry event names and log or exception messages. GraceCalculator turns the two day counts
 * into seconds and logs two of the messages. The rest are plain string values whose text is
 * exactly what gets written or compared wherever they are used.
 */
namespace ZANG_Licensing
{
	public class CommonResources
	{
		/// <summary>
		/// GraceCalculator multiplies this by 86,400, so 15 days becomes 1,296,000 seconds after
		/// the first failed license check.
		/// </summary>
		public const int GRACE_PERIOD_DAYS = 15;
		/// <summary>
		/// Turned into 2,592,000 seconds (30 × 86,400) and added to the stored trial start date to
		/// find the trial's end.
		/// </summary>
		public const int TRIAL_PERIOD_DAYS = 30;

		public const string       RESPONDER_SERVICE_NAME  = "ZANG_Licensing";

		public const string       MSG_STARTING_TRIAL                        = "Starting Trial!";
		public const string       MSG_ACTIVATING_SUBSCRIPTION_FROM_TRIAL    = "Activating Subscription from Trial";

		/// <summary>
		/// Raw state strings, kept apart from the two locally defined states GRACE and TRIAL below.
		/// </summary>
		public const string CUMULUS_LICENSE_STATE_VALID   					= "VALID";
		public const string CUMULUS_LICENSE_STATE_INVALID 					= "INVALID";
		public const string CUMULUS_LICENSE_STATE_EXPIRED 					= "EXPIRED";

		public const string LICENSE_STATE_GRACE 							= "GRACE";
		public const string LICENSE_STATE_TRIAL 							= "TRIAL";

		/// <summary>
		/// Event names are sent as literal strings, so renaming one changes what is reported.
		/// </summary>
		public const string TELEMETRY_TRIAL_START                     		= "StartedTrial";
		public const string TELEMETRY_OTP_ACTIVATION_ATTEMPT          		= "AttemptingActivation";
		public const string TELEMETRY_OTP_ACTIVATION_SUCCESSFUL       		= "SuccessfulActivation";
		public const string TELEMETRY_OTP_ACTIVATION_FAILED           		= "FailedActivation";

		public const string TELEMETRY_LICENSE_CHECK_STARTED 				= "CheckStarted";
		public const string TELEMETRY_TRIAL_VALID           				= "TrialValid";
		public const string TELEMETRY_TRIAL_EXPIRED         				= "TrialExpired";
		public const string TELEMETRY_LICENSE_VALID         				= "ValidLicense";
		public const string TELEMETRY_LICENSE_INVALID       				= "InvalidLicense";
		public const string TELEMETRY_LICENSE_GRACE_PERIOD  				= "InGracePeriod";
		public const string TELEMETRY_LICENSE_EXPIRED       				= "ExpiredLicense";
		public const string TELEMETRY_LICENSE_STATE_CHANGED 				= "StateChanged";

		public const string MSG_EMPTY_EXCEPTION                                 	= "Cannot store empty values";
		public const string MSG_HOST_URL_UNRECOGNIZED                               = "Host URL not recognized!";
		public const string MSG_SUBSCRIPTION_TO_TRIAL                               = "Attempting to Activate Trial from a Subscription - This shouldn't happen!";
		public const string MSG_DB_NO_SUBSCRIPTION_OR_TRIAL                         = "No subscription or trial start date in database!";
		public const string MSG_SUBSCRIPTION_NOT_TRIAL                              = "This is a subscription, not a trial!";
		public const string MSG_INVALID_OR_NULL_TRIAL_START                         = "Invalid or empty trial start date!";
		/// <summary>
		/// CumulusStorage throws this same text as an inline literal, so editing this constant does
		/// not change the message those getters throw.
		/// </summary>
		public const string MSG_WRONG_KEY_TYPE                                      = "Attempting to retrieve wrong key type!";

		/// <summary>
		/// Text shown when device activation hits the seat limit.
		/// </summary>
		public const string SEAT_COUNT_ERROR_DESC = "You have already activated the maximum number of devices";
	}
}
