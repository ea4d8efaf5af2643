/*
 * Builds the event payload sent to the server: a list of string-keyed event dictionaries plus a
 * send time and message version. AddIncidentEvent and AddFeedbackEvent each check their input,
 * turn a UTC time into Unix epoch seconds, append one dictionary to eventList, then call
 * PopulateCommonFields to refresh msgSentTime and msgVersion. Several events can build up in one
 * message, and the common fields always reflect the most recent add.
 */
using CommonDotNET;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZANG_Licensing
{
	/**
	 * Structure for what the Server expects as event input
	 */
	public class EventMessage
	{
		/// <summary>
		/// Incident events get an eventType made of this prefix plus the TriggeredBy enum name.
		/// Feedback events use the fixed feedback value.
		/// </summary>
		private const string EventType_ZANG = "ZANG_",
			EventTypeFeedback = "ZANG_Feedback";
		private const string EventSubType_Quarantined = "Quarantined",
									EventSubType_Terminated = "Terminated",
									EventSubType_Restored = "Restored";

		public EventMessage()
		{
			eventList = new List<Dictionary<string, string>>();
		}

		[DataMember]
		public List<Dictionary<string, string>> eventList;

		[DataMember]
		public string msgSentTime;

		[DataMember]
		public string msgVersion;

		/// <summary>
		/// Returns false and adds nothing when deviceId is null or empty or status is null.
		/// </summary>
		public bool AddIncidentEvent (string deviceId, SBACipolla.IncidentStatus status, string eventSubType = "")
		{
			if (string.IsNullOrEmpty(deviceId) || status == null) {
				Logger.Warning("No deviceID or IncidentStatus!");
				return false;
			}

			DateTime utcOccurance = status.IncidentTimeUTC.ToDateTime();
			// Subtracting the epoch start gives the elapsed time, and the cast drops fractional
			// seconds. For example, 1970-01-01 00:01:30.7 becomes 90.
			TimeSpan ts = utcOccurance.Subtract (new DateTime (1970, 1, 1));
			long epochSeconds = (long)ts.TotalSeconds;


			// The subtype is chosen in order: unquarantined gives Restored, zero quarantined files
			// gives Terminated, and a positive count gives Quarantined. A negative count leaves it
			// as "Unknown".
			string eSubType = "Unknown";
			if (status.IsUnquarantined) {
				eSubType = EventSubType_Restored;
			} else if (status.NumOfQuarantinedFiles == 0) {
				eSubType = EventSubType_Terminated;
			} else if (status.NumOfQuarantinedFiles > 0) {
				eSubType = EventSubType_Quarantined;
			}
			// Credentials and the license are read from LicenseManager each time an event is
			// added.
			UserCredentials uc = LicenseManager.GetCredentials ();
			License license = LicenseManager.GetLicense ();
			var eventDict = new Dictionary<string, string> (){
				{ "deviceID", deviceId }, 
				{ "eventType", EventType_ZANG + status.TriggeredBy.ToString() },
				{ "eventTime", epochSeconds.ToString() }, 
				{ "eventSubType", eSubType},
				{ "UserID", uc.UserName},
				{ "SKU", license.sku },
				{ "Version", ProductInfo.ProductInfoStore.Instance.Version.ToString() },
				{ "ProtectionName", status.ProtectionName },
				{ "ProcessName", status.Trigger.ProcessName },
				{ "FilePath", status.Trigger.FilePath },
				{ "Hash", status.Trigger.Hash }
			};
			eventList.Add (eventDict);
			PopulateCommonFields ();
			return true;
		}

		public bool AddFeedbackEvent(string deviceId, UI.SurveyResponse response, string eventSubType = "") 
		{
			if (string.IsNullOrEmpty(deviceId) || response == null) {
				Logger.Warning("No deviceID or SurveyResponse!");
				return false;
			}
			// Feedback events are stamped with the current time, because a survey response carries
			// no time of its own.
			DateTime utcOccurance = DateTime.UtcNow;
			TimeSpan ts = utcOccurance.Subtract (new DateTime (1970, 1, 1));
			long epochSeconds = (long)ts.TotalSeconds;

			// The score appears both in the subtype text and in Rating. A score of 4 gives the
			// subtype "1-day Feedback: 4".
			var eventDict = new Dictionary<string, string> (){
				{ "deviceID", deviceId }, 
				{ "eventType", EventTypeFeedback },
				{ "eventTime", epochSeconds.ToString() }, 
				{ "eventSubType", "1-day Feedback: " + response.Score.ToString ()},
				{ "Version", ProductInfo.ProductInfoStore.Instance.Version.ToString() },
				{ "Rating", response.Score.ToString ()}, 
				{ "TopComplaint", response.Complaint.ToString()}
			};
			eventList.Add (eventDict);
			PopulateCommonFields ();
			return true;
		}

		/// <summary>
		/// Called after every add, so msgSentTime is overwritten with the latest add time. The
		/// version stays "1.0".
		/// </summary>
		private void PopulateCommonFields()
		{
			var nowTime = DateTime.UtcNow;
			TimeSpan nts = nowTime.Subtract (new DateTime (1970, 1, 1));
			msgSentTime = ((long)nts.TotalSeconds).ToString();
			msgVersion = "1.0";
		}
	}
}
