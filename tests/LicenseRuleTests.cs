/*
 * Tests the licence rules against a local licensing server that refuses every call. The rules
 * covered are the grace period after a refused check, the thirty-day trial, how an expired
 * subscription is reported, the store's write-and-read round trip, and the refusal of blank
 * fields. Each test first calls Start, or the StartSubscription helper built on it, so that
 * storage and the channel exist before LicenseManager is used.
 */
using System;
using System.Linq;
using Xunit;
using ZANG_Licensing.MgrSvc;
using Keys = ZANG_Licensing.CumulusStorage.CumulusKeys;

namespace ZANG_Licensing.Tests
{
    /// <summary>
    /// The grace, trial and store rules that the jobs rest on, against the refusing stand-in.
    /// </summary>
    public class LicenseRuleTests : LicensingTest
    {
        /// <summary>
        /// Reads the licence state string that LicenseManager keeps in shared storage, such as
        /// "GRACE" or "EXPIRED".
        /// </summary>
        private static string State => CumulusStorage.Instance.GetStringProperty(Keys.LICENSE_STATE);

        /// <summary>
        /// Sets up a running component holding valid credentials and a subscription that ends 100
        /// days from now.
        /// </summary>
        private void StartSubscription()
        {
            Start();
            LicenseManager.SetCredentials(Credentials());
            LicenseManager.ActivateSubscription(DateTime.UtcNow.AddDays(100));
        }

        [Fact]
        public void ARefusedCheckStartsGraceAndFifteenDaysOnTheSubscriptionExpires()
        {
            StartSubscription();

            // The server refuses the check, yet the licence stays valid: the state becomes GRACE
            // and the first failed check is stamped with the current time.
            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_VALID, LicenseManager.CheckLicenseSync());
            Assert.Equal("GRACE", State);
            Assert.InRange(StoredDate(Keys.FIRST_FAILED_CHECK_DATE_UTC), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(100, DaysRemaining);

            // Backdating the first failure to 16 days ago puts it past the 15-day grace period.
            // Sixteen days ago plus 15 is one day ago, so the next check expires the licence and
            // stores that date as its expiry.
            DateTime failed = DateTime.UtcNow.AddDays(-16);
            LicenseManager.MarkFailedCheck(failed);

            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_EXPIRED, LicenseManager.CheckLicenseSync());
            Assert.Equal("EXPIRED", State);
            Assert.Equal(failed.AddDays(15), StoredDate(Keys.EXPIRATION_DATE_UTC));
            Assert.Equal(0, DaysRemaining);
        }

        [Fact]
        public void AGoodCheckOnADateStartsTheGraceWindowAnew()
        {
            StartSubscription();
            LicenseManager.MarkFailedCheck(DateTime.UtcNow.AddDays(-16));

            // A good check stamped now outweighs the failure 16 days back. The next refused check
            // leaves the licence valid and in GRACE instead of expiring it.
            LicenseManager.MarkGoodCheck(DateTime.UtcNow);

            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_VALID, LicenseManager.CheckLicenseSync());
            Assert.Equal("GRACE", State);
        }

        [Fact]
        public void TrialStartsForThirtyDaysAndGivesWayToASubscription()
        {
            Start();
            // The trial start is ten days back, so the expiry is 20 days ahead. A few milliseconds
            // pass before GetLicenseInfo reads it, so the whole days left come out as 19.
            DateTime start = DateTime.UtcNow.AddDays(-10);

            LicenseManager.ActivateTrial(start);

            Assert.Equal(start.AddDays(30), StoredDate(Keys.EXPIRATION_DATE_UTC));
            LicenseInfo trial = LicenseManager.GetLicenseInfo();
            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_TRIAL_VALID, trial.State);
            Assert.Equal(start.AddDays(30), trial.ExpirationDateUTC);
            Assert.Equal(19, trial.TrialDaysLeft);

            // Activating a subscription removes the stored trial start. After that, even with a
            // failed check on record, ActivateTrial throws instead of starting a new trial.
            LicenseManager.ActivateSubscription(DateTime.UtcNow.AddDays(100));

            Assert.False(CumulusStorage.Instance.HasProperty(Keys.TRIAL_START_DATE_UTC));
            LicenseManager.MarkFailedCheck();
            Assert.Throws<Exception>(() => LicenseManager.ActivateTrial());
        }

        [Fact]
        public void LicenseInfoReportsAnExpiredSubscription()
        {
            Start();
            DateTime expired = DateTime.UtcNow.AddDays(-2);
            LicenseManager.SetCredentials(Credentials());
            // The licence string says "VALID", but the expiry two days back is what makes
            // GetLicenseInfo report EXPIRED. TrialDaysLeft is 0 because this is not a trial.
            LicenseManager.SetLicense(new License("sku-1", "key-1", "VALID", expired));
            CumulusStorage.Instance.SetProperty(Keys.OTP, "CODE-1");

            LicenseInfo info = LicenseManager.GetLicenseInfo();

            Assert.Equal(eLICENSE_STATE.eLICENSE_STATE_EXPIRED, info.State);
            Assert.Equal(expired, info.ExpirationDateUTC);
            Assert.Equal("sku-1", info.Sku);
            Assert.Equal("Bob", info.UserName);
            Assert.Equal(0, info.TrialDaysLeft);
        }

        [Fact]
        public void TheStoreGivesBackASubscriptionsKeysAndDates()
        {
            Start();
            DateTime expiry = DateTime.UtcNow.AddDays(100), failed = DateTime.UtcNow.AddDays(-3);
            LicenseManager.SetCredentials(Credentials());
            LicenseManager.SetLicense(new License("sku-1", "key-1", "VALID", expiry));
            LicenseManager.MarkFailedCheck(failed);

            // Separate LicenseDB instances write and then read, so every value asserted below has
            // come back through storage and not from memory.
            new LicenseDB().Write();
            new LicenseDB().Read();

            UserCredentials uc = LicenseManager.GetCredentials();
            // All eight credential fields come back intact, in this order.
            Assert.Equal(new[] { ProductionHost, "SOURCE", "device-1", "pc", "Bob", "pw", "token", "re-token" },
                new[] { uc.Host, uc.PartnerID, uc.DeviceID, uc.DeviceName, uc.UserName, uc.Password, uc.AuthToken, uc.ReAuthToken });
            License license = LicenseManager.GetLicense();
            Assert.Equal(new[] { "sku-1", "key-1", "VALID" }, new[] { license.sku, license.licenseKey, license.licenseState });
            Assert.Equal(expiry, license.expirationDate);
            Assert.Equal(failed, StoredDate(Keys.FIRST_FAILED_CHECK_DATE_UTC));
        }

        [Fact]
        public void TheStoreGivesBackATrialWithOnlyItsDates()
        {
            Start();
            // Start on an empty data folder has already stored a trial start date.
            DateTime start = StoredDate(Keys.TRIAL_START_DATE_UTC);
            LicenseManager.SetCredentials(Credentials());

            new LicenseDB().Write();
            new LicenseDB().Read();

            // Credentials set during a trial are not kept through the write and read, while the
            // trial's start date and its 30-day expiry are.
            Assert.Null(LicenseManager.GetCredentials());
            Assert.Equal(start, StoredDate(Keys.TRIAL_START_DATE_UTC));
            Assert.Equal(start.AddDays(30), StoredDate(Keys.EXPIRATION_DATE_UTC));

            // Once storage is reset, Write throws because there is nothing to write.
            CumulusStorage.Instance.Reset();
            Assert.Throws<Exception>(() => new LicenseDB().Write());
        }

        [Fact]
        public void CredentialsAndLicenceWithAnEmptyFieldAreRefused()
        {
            Start();
            // Blanks one writable credential property at a time on a fresh, otherwise complete
            // set. Any single empty field must cause SetCredentials to throw ArgumentException.
            foreach (var property in typeof(UserCredentials).GetProperties().Where(p => p.CanWrite))
            {
                UserCredentials uc = Credentials();
                property.SetValue(uc, "");
                Assert.Throws<ArgumentException>(() => LicenseManager.SetCredentials(uc));
            }
            DateTime expiry = DateTime.UtcNow.AddDays(1);
            Assert.Throws<ArgumentException>(() => LicenseManager.SetLicense(new License("", "key", "VALID", expiry)));
            Assert.Throws<ArgumentException>(() => LicenseManager.SetLicense(new License("sku", "", "VALID", expiry)));
            Assert.Throws<ArgumentException>(() => LicenseManager.SetLicense(new License("sku", "key", "", expiry)));
            // A licence built without an expiry date is refused just like one with a blank string
            // field.
            Assert.Throws<ArgumentException>(() => LicenseManager.SetLicense(new License("sku", "key", "VALID")));
            // None of the refused credential sets was stored.
            Assert.Null(LicenseManager.GetCredentials());
        }
    }
}
