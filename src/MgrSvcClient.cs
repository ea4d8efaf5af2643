/*
 * Requester side of the "ZANG_Licensing" channel. Initialize creates and starts a
 * RequesterManager. Each request method then sends a lookup named after the matching responder
 * method, casts the reply to the expected response type, and logs it. Initialize must run before
 * any request, because every request dereferences ReqManager. Stop and Dispose release the
 * manager.
 */
using CommonDotNET;
using MsgAPI;
using System;
using System.Linq;

namespace ZANG_Licensing
{
	public class MgrSvcClient : IDisposable
	{
		private bool stopped;
		private MsgAPI.RequesterManager ReqManager;
		public void Initialize () {
			// Sets the process-wide static receive timeout to 30 seconds on every call, even when
			// the manager already exists.
			ChannelResponder.RECV_TIMEOUT_FOR_GET = new TimeSpan (0, 0, 30);
			if (ReqManager == null) {
				ReqManager = new MsgAPI.RequesterManager ();
			}
			// Starts the manager only once. If Start fails, a later Initialize call tries again
			// with the same manager.
			if (!ReqStarted) {
				ReqStarted = ReqManager.Start ("ZANG_Licensing", null);
			}
		}

		/// <summary>
		/// After the first call, the stopped flag turns later calls into no-ops. ReqStarted is not
		/// reset here.
		/// </summary>
		public void Stop()
		{
			if (stopped)
				return;
			stopped = true;
			DotNetUtils.SafeDispose (ref ReqManager);
		}

		public MgrSvc.CumulusResponse Activate (MgrSvc.Activate a) {
			MgrSvc.CumulusResponse resp;
			// A missing reply or one of the wrong type becomes an INTERNALERROR response, so
			// Activate never returns null.
			if ((resp = ReqManager.Lookup ("Activate", a) as MgrSvc.CumulusResponse) == null)
				return new MgrSvc.CumulusResponse { Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR };
			Logger.Info (string.Format ("Activate - {0}", resp.Status));
			return resp;
		}

		/// <summary>
		/// Returns null when there is no usable reply. The ?. operator lets the log line handle
		/// that case without throwing.
		/// </summary>
		public MgrSvc.LicenseStateResponse CheckLicense (MgrSvc.CheckLicenseState cls) {
			MgrSvc.LicenseStateResponse resp = ReqManager.Lookup ("CheckLicense", cls) as MgrSvc.LicenseStateResponse;
			Logger.Info (string.Format ("CheckLicense State - {0}", resp?.State));
			return resp;
		}
		public MgrSvc.LicenseInfoResponse GetLicense (MgrSvc.CheckLicenseState cls) {
			MgrSvc.LicenseInfoResponse resp = ReqManager.Lookup ("GetLicense", cls) as MgrSvc.LicenseInfoResponse;
			if (resp == null)
				return null;
			Logger.Info (string.Format ("GetLicense State - {0}", resp.State));
			Logger.Info (string.Format ("GetLicense UserName - {0}", resp.UserName));
			Logger.Info (string.Format ("GetLicense DeviceID - {0}", resp.DeviceID));
			Logger.Info (string.Format ("GetLicense DeviceName - {0}", resp.DeviceName));
			Logger.Info (string.Format ("GetLicense Host - {0}", resp.Host));
			Logger.Info (string.Format ("GetLicense PartnerID - {0}", resp.PartnerID));
			Logger.Info (string.Format ("GetLicense SKU - {0}", resp.SKU));
			// The OTP and license key are logged as "****" when present and as empty text
			// otherwise, so their values never reach the log.
			Logger.Info (string.Format ("GetLicense OTP - {0}", string.IsNullOrEmpty (resp.OTP) ? "" : "****"));
			Logger.Info (string.Format ("GetLicense LicenseKey - {0}", string.IsNullOrEmpty (resp.LicenseKey) ? "" : "****"));
			Logger.Info (string.Format ("GetLicense ExpirationDateUTC - {0}", resp.ExpirationDateUTC));
			Logger.Info (string.Format ("GetLicense TrialDaysLeft - {0}", resp.TrialDaysleft));
			return resp;
		}
		public MgrSvc.CumulusResponse Delete (MgrSvc.DeleteDevice d) {
			MgrSvc.CumulusResponse resp = ReqManager.Lookup ("Delete", d) as MgrSvc.CumulusResponse;
			Logger.Info (string.Format ("Delete Status - {0}", resp?.Status));
			return resp;
		}
		/// <summary>
		/// Sends the whole detection; the responder uses only its IncidentStatus.
		/// </summary>
		public MgrSvc.CumulusResponse PostEvent (Telem.Detection detection) {
			MgrSvc.CumulusResponse resp = ReqManager.Lookup("PostEvent", detection) as MgrSvc.CumulusResponse;
			Logger.Info(string.Format("PostEvent Status - {0}", resp?.Status));
			return resp;
		}

		/// <summary>
		/// Like the other lookups except Activate, this returns null when no CumulusResponse comes
		/// back.
		/// </summary>
		public MgrSvc.CumulusResponse PostFeedbackEvent (UI.SurveyResponse response) {
			MgrSvc.CumulusResponse resp = ReqManager.Lookup("PostFeedbackEvent", response) as MgrSvc.CumulusResponse;
			Logger.Info(string.Format("Status - {0}", resp?.Status).AddCaller());
			return resp;
		}
		private bool ReqStarted { get; set;}

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		/// <summary>
		/// Runs Stop, then disposes the manager and nulls the field. After this, any request method
		/// would fail until Initialize creates a new manager.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Stop();
					DotNetUtils.SafeDispose(ReqManager);
					ReqManager = null;
				}

				disposedValue = true;
			}
		}
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}
		#endregion
	}
}
