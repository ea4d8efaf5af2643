/*
 * Serves licensing requests over the messaging layer on the "ZANG_Licensing" channel. Initialize
 * first ensures the licensing database, then registers this object's methods and properties with a
 * ResponderManager and starts it. Each of the six handlers returns a fallback response for null
 * input; otherwise it runs a LicenseManager call between Pre and Post. Pre raises the shared
 * static ChannelResponder.RECV_TIMEOUT_FOR_GET to 90 seconds, and Post puts back the value Pre
 * saved. The constructor saves the prior timeout and sets it to 30 seconds, and Stop restores the
 * saved value.
 */
using CommonDotNET;
using MsgAPI;
using System;
using System.Net.Http;
using CommonStore;
using MsgAPI_MgrSvc;
using Data;
using Newtonsoft.Json;

namespace ZANG_Licensing
{
	public class MgrSvcChannelRep : IDisposable
	{
		/// <summary>
		/// Receive timeout used while a handler waits on a LicenseManager operation.
		/// </summary>
		private static readonly TimeSpan
			tsCumulusOperationTimeout = new TimeSpan(0, 0, 90);

		/// <summary>
		/// Timeout value found at construction, restored by Stop. It is static, so all instances
		/// share one slot.
		/// </summary>
		private static TimeSpan tsDefault;

		private bool stopped;
		private MsgAPI.ResponderManager RepManager;

		/// <summary>
		/// Single static slot where Pre saves the current timeout for Post to restore.
		/// </summary>
		private static TimeSpan tsDefaultTimeout;

		public MgrSvcChannelRep()
		{
			tsDefault = ChannelResponder.RECV_TIMEOUT_FOR_GET;
			ChannelResponder.RECV_TIMEOUT_FOR_GET = new TimeSpan (0, 0, 30);
		}

		/// <summary>
		/// Throws if already started. Returns false if the database cannot be ensured or the
		/// manager fails to start. In that failure case the manager is disposed and RepStarted
		/// stays false, so Initialize can be called again.
		/// </summary>
		public bool Initialize()
		{
			if (RepStarted) {
				throw new Exception ("Initialize cannot be called twice");
			}
			if(!EnsureDB())
			{
				Logger.Fatal("License channel cannot be set, the DB is unconfirmed.");
				return false;
			}

			RepManager = new MsgAPI.ResponderManager ();
			// Registers this object's handler methods. The requester side looks them up by the
			// same names, "Activate", "CheckLicense" and so on.
			RepManager.AddLookups (this);
			RepManager.AddProperties (this);
			RepStarted = RepManager.Start ("ZANG_Licensing", null);
			if(!RepStarted) // something went wrong, clean up what we have
			{
				DotNetUtils.SafeDispose(ref this.RepManager);
			}

			return RepStarted;
		}

		/// <summary>
		/// Stop the responder.
		/// </summary>
		/// <returns>true</returns>
		public bool Stop()
		{
			// The timeout is restored before the stopped check, so every Stop call puts it back.
			ChannelResponder.RECV_TIMEOUT_FOR_GET = tsDefault;
			if (stopped)
				return true;
			stopped = false;

			DotNetUtils.SafeDispose (ref RepManager);
			return true;
		}

		public MgrSvc.CumulusResponse Activate(MgrSvc.Activate a)
		{
			if (a == null) {
				return new MgrSvc.CumulusResponse{ Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR };
			}
			// If LicenseManager throws here, Post does not run and the 90-second timeout stays in
			// effect.
			Pre ();
			MgrSvc.CumulusResponse resp = new MgrSvc.CumulusResponse();
			resp.Status = LicenseManager.Activate (a.OTP, a.Email);
			Post ();
			return resp;
		}

		public MgrSvc.LicenseStateResponse CheckLicense(MgrSvc.CheckLicenseState cls)
		{
			if (cls == null) {
				return new MgrSvc.LicenseStateResponse{ State = MgrSvc.eLICENSE_STATE.UNKNOWN };
			}
			Pre ();
			MgrSvc.LicenseStateResponse resp = new MgrSvc.LicenseStateResponse();
			resp.State = LicenseManager.CheckLicenseSync ();
			Post ();
			return resp;
		}

		/// <summary>
		/// Returns null both for a null request and when LicenseManager has no license info.
		/// </summary>
		public MgrSvc.LicenseInfoResponse GetLicense(MgrSvc.CheckLicenseState cls)
		{
			if (cls == null) {
				return null;
			}
			Pre ();
			LicenseInfo info = LicenseManager.GetLicenseInfo ();
			Post ();
			if (info == null) {
				return null;
			}
			// The expiration is tagged as UTC because Timestamp.FromDateTime rejects DateTime
			// values whose Kind is not Utc.
			return new MgrSvc.LicenseInfoResponse {
				State = info.State,
				UserName = info.UserName,
				DeviceID = info.DeviceId,
				DeviceName = info.DeviceName,
				Host = info.Host,
				PartnerID = info.PartnerId,
				SKU = info.Sku,
				OTP = info.OTP,
				LicenseKey = info.LicenseKey,
				ExpirationDateUTC = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(DateTime.SpecifyKind(info.ExpirationDateUTC, DateTimeKind.Utc)),
				TrialDaysleft = info.TrialDaysLeft
			};
		}

		/// <summary>
		/// A true delete result maps to OKAY, and false maps to NOTFOUND.
		/// </summary>
		public MgrSvc.CumulusResponse Delete(MgrSvc.DeleteDevice d)
		{
			if (d == null) {
				return new MgrSvc.CumulusResponse{ Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR };
			}
			Pre ();

			bool devdeleted = LicenseManager.DeleteDeviceSync ();
			Post ();
			if (devdeleted) {
				return new MgrSvc.CumulusResponse {
					Status = MgrSvc.eCUMULUS_STATUS.OKAY
				};
			}
			return new MgrSvc.CumulusResponse {
				Status = MgrSvc.eCUMULUS_STATUS.NOTFOUND
			};
		}

		/// <summary>
		/// Only the detection's IncidentStatus is passed on to LicenseManager.
		/// </summary>
		public MgrSvc.CumulusResponse PostEvent(Telem.Detection detection)
		{
			if (detection == null) {
				return new MgrSvc.CumulusResponse{ Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR };
			}
			Pre ();
			bool posted = LicenseManager.PostEvent (detection.IncidentStatus);
			Post ();
			if (posted) {
				return new MgrSvc.CumulusResponse {
					Status = MgrSvc.eCUMULUS_STATUS.OKAY
				};
			}
			return new MgrSvc.CumulusResponse {
				Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR
			};
		}

		public MgrSvc.CumulusResponse PostFeedbackEvent(UI.SurveyResponse response)
		{
			if (response == null) {
				return new MgrSvc.CumulusResponse{ Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR };
			}
			Pre ();
			bool posted = LicenseManager.PostFeedbackEvent (response);
			Post ();
			if (posted) {
				return new MgrSvc.CumulusResponse {
					Status = MgrSvc.eCUMULUS_STATUS.OKAY
				};
			}
			return new MgrSvc.CumulusResponse {
				Status = MgrSvc.eCUMULUS_STATUS.INTERNALERROR
			};
		}

		/// <summary>
		/// Turns any exception from database setup into a logged false result, so Initialize
		/// reports failure instead of throwing.
		/// </summary>
		private bool EnsureDB()
		{
			try
			{
				Logger.Info ("Licensing: EnsureDB");
				return LicenseDBSetup.EnsureLicensingDB();
			}
			catch(Exception e)
			{
				ErrorLogger.Log("EnsureDB threw an exception.", e);
				return false;
			}
		}

		/// <summary>
		/// Extend the receive timeout for a cloud operation
		/// </summary>
		private void Pre()
		{
			tsDefaultTimeout = ChannelResponder.RECV_TIMEOUT_FOR_GET;
			ChannelResponder.RECV_TIMEOUT_FOR_GET = tsCumulusOperationTimeout;
		}

		/// <summary>
		/// Restore the receive timeout
		/// </summary>
		private void Post()
        {
			ChannelResponder.RECV_TIMEOUT_FOR_GET = tsDefaultTimeout;
        }

		private bool RepStarted { get; set; }

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		/// <summary>
		/// The disposedValue guard makes cleanup run once. It calls Stop, which restores the
		/// timeout, and then releases the manager.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Stop();
					DotNetUtils.SafeDispose(RepManager);
				}

				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}
		#endregion
	}
}
