/*
 * Keeps licensing values in memory in one process-wide dictionary keyed by CumulusKeys, reached
 * through the Instance singleton. Values are stored as object; three keys hold DateTime and the
 * rest strings, and each typed getter rejects keys of the other kind. Both getters throw
 * KeyNotFoundException for a missing key, which GraceCalculator catches to mean "no date".
 * SetProperty adds or replaces, UpdateProperty only replaces, and Reset empties everything.
 */
using System;
using System.Collections.Generic;
using CommonDotNET;

namespace ZANG_Licensing
{
    public class CumulusStorage
    {
        public static CumulusStorage Instance { get; } = new CumulusStorage();
        /// <summary>
        /// Static, so every caller shares the same entries. Values are not type-checked on the way
        /// in, so a wrong type only shows up as a cast exception in a getter.
        /// </summary>
        private static Dictionary<CumulusKeys, object> m_Dict = new Dictionary<CumulusKeys, object>();

        public void Reset()
        {
            m_Dict.Clear();
        }

        public enum CumulusKeys
        {
            PARTNER_ID,
            HOST,
            DEVICE_ID,
            DEVICE_NAME,
            USERNAME,
            PASSWORD,
            AUTH_TOKEN,
            RE_AUTH_TOKEN,
            SKU,
            LICENSE_KEY,
            LICENSE_STATE,
            FIRST_FAILED_CHECK_DATE_UTC,
            EXPIRATION_DATE_UTC,
            OTP,
            TRIAL_START_DATE_UTC,
        }

        private CumulusStorage() { }

        /// <summary>
        /// Asking for a non-date key such as HOST throws a plain Exception before any lookup; a
        /// date key that was never set throws KeyNotFoundException.
        /// </summary>
        public DateTime GetDateTimeProperty(CumulusKeys key)
        {
            if (!IsDateTimeKey(key))
                throw new Exception("Attempting to retrieve wrong key type!");

            if (m_Dict.ContainsKey(key))
                return (DateTime)m_Dict[key];

            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Used for every key that is not a date. A stored null comes back as null, and a stored
        /// non-string fails the cast.
        /// </summary>
        public string GetStringProperty(CumulusKeys key)
        {
            if (IsDateTimeKey(key))
                throw new Exception("Attempting to retrieve wrong key type!");

            if (m_Dict.ContainsKey(key))
                return (string)m_Dict[key];

            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Adds the key if absent, otherwise overwrites it; null values are accepted.
        /// </summary>
        public void SetProperty(CumulusKeys key, object value)
        {
            if (m_Dict.ContainsKey(key))
                m_Dict[key] = value;
            else
                m_Dict.Add(key, value);
        }

        public void SetProperties(Dictionary<CumulusKeys, object> dict)
        {
            foreach (var kvp in dict)
            {
                SetProperty(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Unlike SetProperty, this never adds: a missing key logs a warning and returns false.
        /// </summary>
        public bool UpdateProperty(CumulusKeys key, object value)
        {
            if (m_Dict.ContainsKey(key))
            {
                m_Dict[key] = value;
                return true;
            }
            else
            {
                CommonDotNET.Logger.Warning("No property with key ", key.ToString());
                return false;
            }
        }

        public bool HasProperty(CumulusKeys key)
        {
            if (m_Dict.ContainsKey(key))
                return true;

            return false;
        }

        /// <summary>
        /// Returns whether a trial start date was present and removed.
        /// </summary>
        public bool DeleteTrialStartEntry()
        {
            if (m_Dict.ContainsKey(CumulusKeys.TRIAL_START_DATE_UTC))
            {
                m_Dict.Remove(CumulusKeys.TRIAL_START_DATE_UTC);
                return true;
            }

            return false;
        }

        /// <summary>
        /// EXPIRATION_DATE_UTC, FIRST_FAILED_CHECK_DATE_UTC and TRIAL_START_DATE_UTC are the only
        /// date keys; adding another needs a case here.
        /// </summary>
        private bool IsDateTimeKey(CumulusKeys key)
        {
            return ((CumulusKeys.EXPIRATION_DATE_UTC == key) ||
                    (CumulusKeys.FIRST_FAILED_CHECK_DATE_UTC == key) ||
                    (CumulusKeys.TRIAL_START_DATE_UTC == key) );
        }

        /// <summary>
        /// Returns the stored object as is, throwing KeyNotFoundException when absent.
        /// </summary>
        private object GetProperty(CumulusKeys key)
        {
            if (m_Dict.ContainsKey(key))
                return m_Dict[key];

            throw new KeyNotFoundException();
        }
    }
}
