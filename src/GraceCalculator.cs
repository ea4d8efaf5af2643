/*
 * Decides from the dates in CumulusStorage whether a subscription, grace period or trial is
 * currently in force, comparing each against DateTime.UtcNow. A subscription holds while its
 * expiration date lies in the future, and grace lasts 15 days from the first failed check. A trial
 * lasts 30 days from its start date, and asking about a trial with no stored start date starts a
 * new one through LicenseManager.ActivateTrial. Missing dates are caught and treated as "not in
 * force", except that a missing trial start counts as active.
 */
using System;
using System.Collections.Generic;
using CommonDotNET;

namespace ZANG_Licensing
{
    public class GraceCalculator
    {
        /// <summary>
        /// Day constants become seconds; the int product, for example 86,400 × 15 = 1,296,000, is
        /// computed before conversion to double.
        /// </summary>
        private static readonly double GRACE_PERIOD_s   = 60 * 60 * 24 * CommonResources.GRACE_PERIOD_DAYS;
        private static readonly double TRIAL_PERIOD_s   = 60 * 60 * 24 * CommonResources.TRIAL_PERIOD_DAYS;

        public static bool IsSubscriptionValid()
        {
            try
            {
                DateTime expDate = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC);

                // Strict comparison: an expiration equal to the current instant already counts as
                // lapsed.
                return (expDate > DateTime.UtcNow);
            }
            catch(KeyNotFoundException)
            {
                CommonDotNET.Logger.Warning("No expiration date found!");
                return false;
            }
        }

        public static bool IsInGracePeriod()
        {
            try
            {
                DateTime firstInvalidCheckDate =
                    CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC);

                // Example: a first failed check ten days ago plus fifteen days ends five days from
                // now, so this returns true.
                return firstInvalidCheckDate.AddSeconds(GRACE_PERIOD_s) > DateTime.UtcNow;
            }
            catch (KeyNotFoundException)
            {
                CommonDotNET.Logger.Warning("No first invalid check date found!");
                return false;
            }
            catch (FormatException)
            {
                CommonDotNET.Logger.Warning("Date in unreadable format!");
                return false;
            }
        }

        /// <summary>
        /// A stored first-failed-check date makes this return false before the trial date is read.
        /// </summary>
        public static bool IsTrialActive()
        {
            // If we somehow have a subscription, then the trial is moot
            if(CumulusStorage.Instance.HasProperty(CumulusStorage.CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC))
            {
                CommonDotNET.Logger.Warning(CommonResources.MSG_SUBSCRIPTION_NOT_TRIAL);
                return false;
            }

            try
            {
                DateTime trialStart = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC);
                // Example: a start ten days ago plus thirty days ends twenty days from now, so the
                // trial is active.
                return trialStart.AddSeconds(TRIAL_PERIOD_s) > DateTime.UtcNow;
            }
            catch (KeyNotFoundException)
            {
                CommonDotNET.Logger.Info(CommonResources.MSG_STARTING_TRIAL);
                // Starts the trial as a side effect and returns true without re-reading the stored
                // start date.
                LicenseManager.ActivateTrial();
                return true;
            }
        }

        /// <summary>
        /// Returns 0 when no trial start is stored.
        /// </summary>
        public static int TrialDaysLeft()
        {
            DateTime trialStart;

            try
            {
                trialStart = CumulusStorage.Instance.GetDateTimeProperty(CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC);
            }
            catch (KeyNotFoundException)
            {
                return 0;
            }

            DateTime trialEnd = trialStart.AddSeconds(TRIAL_PERIOD_s);
            TimeSpan remaining = trialEnd.Subtract(DateTime.UtcNow);

            // Days truncates toward zero: 19 days 18 hours left gives 19, and 12 hours past the
            // end (−0.5 days) gives 0, while 36 hours past gives −1.
            return remaining.Days;
        }
    }
}
