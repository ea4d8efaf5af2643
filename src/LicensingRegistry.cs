/*
 * Reads and writes licensing values in the registry under two fixed HKLM paths. OTP is read-only,
 * FeedbackSent goes through the base store's DWord setter, and LicenseDaysRemaining writes
 * directly through Registry.SetValue. No values are cached.
 */
using System;
using System.Security;
using CommonStore;
using Microsoft.Win32;

namespace ZANG_Licensing
{
    public class LicensingRegistry : Registrystore
    {
        /// <summary>
        /// These are full paths including the hive name, which Registry.SetValue requires as its
        /// key name.
        /// </summary>
        static readonly string REG_HKLM_SUBPATH_ZANG = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WeldeVel\\ZANG";
        static readonly string REG_HKLM_SUBPATH_ZA_WSC = @"HKEY_LOCAL_MACHINE\SOFTWARE\WeldeVel\ZoneAlarm\WSC";
        public LicensingRegistry()
            : base(null)
        { }

        #region OTP

        /// <summary>
        /// OTP of the license
        /// </summary>
        public string OTP
        {
            get
            {
                return Get(REG_HKLM_SUBPATH_ZANG, "OTP", null);
            }
        }

        #endregion

        #region FeedbackSent

        /// <summary>
        /// 0 if sent, 1 if not
        /// </summary>
        public int? FeedbackSent
        {
            get
            {
                // Returns null when the value is missing, by way of the NullInt default.
                return Get(REG_HKLM_SUBPATH_ZANG, "FeedbackSent", NullInt);
            }
            set
            {
                SetRegDWord(REG_HKLM_SUBPATH_ZANG, "FeedbackSent", value);
            }
        }

        #endregion

        #region LicenseDaysRemaining

        /// <summary>
        /// for use of ZASS to show end user expiration warning
        /// </summary>
        public int? LicenseDaysRemaining
        {
            get
            {
                return Get(REG_HKLM_SUBPATH_ZA_WSC, "LicenseDaysRemaining", NullInt);
            }
            set
            {
                // Reads the current value first and writes only when it differs, so setting the
                // same number twice causes a single registry write.
                if (value != Get(REG_HKLM_SUBPATH_ZA_WSC, "LicenseDaysRemaining", NullInt))
                {
                    Registry.SetValue(REG_HKLM_SUBPATH_ZA_WSC, "LicenseDaysRemaining", value, RegistryValueKind.DWord);
                }
            }
        }

        #endregion

        protected override void ResetCache(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Get-only auto-property that is never assigned here, so caching is off.
        /// </summary>
        protected override bool DoesCache
        {
            get;
        }
    }
}
