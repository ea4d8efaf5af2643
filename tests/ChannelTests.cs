using System;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32;
using SBACipolla;
using Xunit;
using ZANG_Licensing.MgrSvc;

namespace ZANG_Licensing.Tests
{
    /// <summary>
    /// Each request job, sent through MgrSvcClient to MgrSvcChannelRep as the example host sends it.
    /// </summary>
    public class ChannelTests : LicensingTest
    {
        /// <summary>
        /// A partner with a code gets an OTP error, a partner with an empty code gets a bad
        /// request, and partner NONE gets SOMETHING_WRONG; no row may store credentials.
        /// </summary>
        [Theory]
        [InlineData("SOURCE", "CODE-1", "", eCUMULUS_STATUS.CUMULUS_OTP_ERROR)]
        [InlineData("RETAIL", "CODE-2", "user@example.com", eCUMULUS_STATUS.CUMULUS_OTP_ERROR)]
        [InlineData("SOURCE", "", "", eCUMULUS_STATUS.CUMULUS_BAD_REQUEST)]
        [InlineData("NONE", "CODE-3", "", eCUMULUS_STATUS.eCUMULUS_STATUS_SOMETHING_WRONG)]
        public void ActivateIsRefusedWithoutStoringCredentials(string partner, string code, string email, eCUMULUS_STATUS expected)
        {
            // ProductInfoStore reads this setting on each access to PartnerID, and "NONE" parses
            // to the NONE member, the same result as an unset value.
            Environment.SetEnvironmentVariable("ZANG_PARTNER", partner);
            Start();

            var reply = Client.Activate(new Activate { OTP = code, Email = email });

            Assert.Equal(expected, reply.Status);
            Assert.Null(LicenseManager.GetCredentials());
        }

        [Fact]
        public void CheckReportsTheTrialAndWritesTheDaysLeft()
        {
            Start();

            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID, Client.CheckLicense(new CheckLicenseState()).State);
            // The value is read after each CheckLicense because the test expects the check to
            // update it: 30 right after start, and 0 once the trial start has been moved 31 days
            // back.
            Assert.Equal(30, DaysRemaining);

            LicenseManager.ActivateTrial(DateTime.UtcNow.AddDays(-31));

            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_TRIAL_EXPIRED, Client.CheckLicense(new CheckLicenseState()).State);
            Assert.Equal(0, DaysRemaining);
        }

        [Fact]
        public void LicenseCarriesTheTrialStateExpirationAndDaysLeft()
        {
            Start();

            var reply = Client.GetLicense(new CheckLicenseState());

            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID, reply.State);
            // The reply's Timestamp, turned back into a DateTime, must equal the value the
            // component stored under EXPIRATION_DATE_UTC.
            Assert.Equal(StoredDate(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC), reply.ExpirationDateUTC.ToDateTime());
            Assert.Equal(29, reply.TrialDaysleft);
        }

        [Fact]
        public void DeleteEventAndFeedbackFailWithoutCredentials()
        {
            Start();
            var incident = new IncidentStatus
            {
                IncidentTimeUTC = Timestamp.FromDateTime(DateTime.UtcNow), TriggeredBy = "Ransomware",
                Trigger = new Trigger { ProcessName = "a.exe", FilePath = "C:\\a.exe", Hash = "00" },
            };

            // With no stored credentials, delete reports NOTFOUND while the event and feedback
            // posts report INTERNALERROR.
            Assert.Equal(eCUMULUS_STATUS.NOTFOUND, Client.Delete(new DeleteDevice()).Status);
            Assert.Equal(eCUMULUS_STATUS.INTERNALERROR, Client.PostEvent(new Telem.Detection { IncidentStatus = incident }).Status);
            Assert.Equal(eCUMULUS_STATUS.INTERNALERROR, Client.PostFeedbackEvent(new UI.SurveyResponse { Score = 3, Complaint = "slow" }).Status);
        }

        [Fact]
        public void TheEmbeddedCodeIsTriedAtStartAndRefused()
        {
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WeldeVel\ZANG";
            // The value has to be in place before Start, and the finally block removes it even
            // when an assertion fails, so later tests start without an embedded code.
            Registry.SetValue(key, "OTP", "EMBEDDED-1");
            try
            {
                Start();

                Assert.True(Server.Requests > 0);
                Assert.False(LicenseManager.ActivateEmbeddedOTP());
                Assert.Null(LicenseManager.GetCredentials());
            }
            finally
            {
                using (var zang = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WeldeVel\ZANG", true))
                    zang.DeleteValue("OTP");
            }
        }
    }
}
