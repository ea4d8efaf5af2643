/*
 * Checks what is sent to and read from the licensing server: the salted login hash, the fields of
 * incident events, how the server's licence and status strings are parsed, and what the async API
 * calls return when the server refuses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBACipolla;
using Xunit;
using ZANG_Licensing.MgrSvc;

namespace ZANG_Licensing.Tests
{
    /// <summary>
    /// What goes to and comes from the licensing server.
    /// </summary>
    public class WireFormatTests : LicensingTest
    {
        [Fact]
        public void TheLoginPasswordIsTheSaltedHashOfTheLoweredPasswordAndUserName()
        {
            // Reads the private SALT constant by reflection so the expected hash is built from the
            // same salt the request uses.
            string salt = (string)typeof(AccessTokenRequest).GetField("SALT", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            string expected;
            // The expected hash is lowercase hex SHA-256 of the salt, then the lowered password,
            // then the lowered user name. For "Pw" and "Bob" that gives salt + "pw" + "bob", while
            // the userName field keeps "Bob" as given.
            using (var sha = SHA256.Create())
                expected = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + "pw" + "bob")).Select(b => b.ToString("x2")));

            var login = JObject.Parse(JsonConvert.SerializeObject(new AccessTokenRequest("Bob", "Pw")));

            Assert.Equal(expected, (string)login["password"]);
            Assert.Equal("Bob", (string)login["userName"]);
        }

        [Fact]
        public void AnIncidentEventCarriesItsSubTypeAndUnixTime()
        {
            Start();
            LicenseManager.SetCredentials(Credentials());
            LicenseManager.SetLicense(new License("sku-1", "key-1", "VALID", DateTime.UtcNow.AddDays(1)));
            var message = new EventMessage();

            // Each case maps to one sub-type: a restored incident gives Restored, no restore with
            // 0 files gives Terminated, and no restore with 2 files gives Quarantined.
            foreach (var (restored, files) in new[] { (true, 3), (false, 0), (false, 2) })
            {
                Assert.True(message.AddIncidentEvent("device-1", new IncidentStatus
                {
                    IncidentTimeUTC = Timestamp.FromDateTime(new DateTime(1970, 1, 2, 0, 0, 30, DateTimeKind.Utc)),
                    IsUnquarantined = restored, NumOfQuarantinedFiles = files, TriggeredBy = "Ransomware",
                    Trigger = new Trigger { ProcessName = "a.exe", FilePath = "C:\\a.exe", Hash = "00" },
                }));
            }

            Assert.Equal(new[] { "Restored", "Terminated", "Quarantined" }, message.eventList.Select(e => e["eventSubType"]));
            // The incident time of 1970-01-02 00:00:30 UTC is 86400 + 30 = 86430 seconds since the
            // Unix epoch, sent as a string.
            Assert.All(message.eventList, e => Assert.Equal("86430", e["eventTime"]));
            Assert.Equal("ZANG_Ransomware", message.eventList[0]["eventType"]);
        }

        [Fact]
        public void TheServersLicenceAndStatusAreRead()
        {
            // The server's expiry "86400" is read as Unix seconds, which is exactly one day after
            // the epoch.
            var license = new License(new LicenseFromCumulus("sku-1", "key-1", "VALID", "86400"));

            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), license.expirationDate);
            Assert.Equal(WebStatus.StatusEnum.OK, new WebStatus("OK").EStatus);
            Assert.Equal(WebStatus.StatusEnum.SUBSCRIPTION_VALIDATION_FAILED, new WebStatus("ERROR_SUBSCRIPTION_VALIDATION_FAILED").EStatus);
            // A status string that is not recognised throws KeyNotFoundException only when EStatus
            // is read, not when the WebStatus is constructed.
            Assert.Throws<KeyNotFoundException>(() => new WebStatus("UNHEARD_OF").EStatus);
        }

        [Fact]
        public async Task TheAsyncCallsAreRefused()
        {
            // Against the refusing server, OTP activation reports an OTP error and leaves the
            // credentials untouched, the token call returns an empty string, and the licence call
            // returns null.
            var uc = new Ref<UserCredentials>(new UserCredentials());

            Assert.Equal(eCUMULUS_STATUS.CUMULUS_OTP_ERROR, await CumulusAPI.ActivateOTPAsync("CODE-1", uc));
            Assert.Null(uc.Value.UserName);
            Assert.Equal("", await CumulusAPI.GetAccessTokenAsync("Bob", "pw", CumulusServer.ServerType.PRODUCTION));
            Assert.Null(await CumulusAPI.GetLicenseAsync("token-1", "device-1", CumulusServer.ServerType.PRODUCTION));
        }
    }
}
