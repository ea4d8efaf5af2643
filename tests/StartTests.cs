/*
 * Checks that the first Start on an empty data folder stores a 30-day trial, and that a second
 * Initialize reads that same trial back instead of starting a new one.
 */
using System;
using Xunit;

namespace ZANG_Licensing.Tests
{
    public class StartTests : LicensingTest
    {
        [Fact]
        public void AnEmptyDataFolderStartsAThirtyDayTrialThatASecondStartReadsBack()
        {
            Start();

            var db = new LicenseDB();
            Assert.Equal("TRIAL", db.LicenseState);
            DateTime start = db.TrialStart.ToDateTime();
            Assert.InRange(start, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(start.AddDays(30), db.ExpirationDate.ToDateTime());

            // Initializing again must keep the earlier start date. If it restarted the trial, the
            // start and expiry asserted below would move.
            LicenseManager.Initialize();

            Assert.Equal("TRIAL", CumulusStorage.Instance.GetStringProperty(CumulusStorage.CumulusKeys.LICENSE_STATE));
            Assert.Equal(start, StoredDate(CumulusStorage.CumulusKeys.TRIAL_START_DATE_UTC));
            Assert.Equal(start.AddDays(30), StoredDate(CumulusStorage.CumulusKeys.EXPIRATION_DATE_UTC));
        }
    }
}
