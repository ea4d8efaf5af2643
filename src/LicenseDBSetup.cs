using System.IO;
using System.Linq;
using CommonConfig;
using CommonStore;

namespace ZANG_Licensing
{
    public class LicenseDBSetup
    {

        internal const string DB_NAME = "ZANG_Licensing";
        /// <summary>
        /// Common DB Contract (CommonStore) is the best way to manage SQLite DB initialization
        /// </summary>
        /// <returns>False if we were unable to ensure the DB</returns>
        public static bool EnsureLicensingDB()
        { 

            // Setup the dependency here to use the Scripts from Data/SQLScripts instead of duplicating
            DirectoryInfo di = new DirectoryInfo(RootProperties.DataDirectory);
            var sqlscripts = new LicensingSQLScripts();

            // A null result from the factory means failure; one retry is made before giving up.
            if (SQLiteDatabaseFactory.InitializeDatabase(DB_NAME, di, null, sqlscripts) == null)
            {
                // first attempt failure, try again before returning false;
                if (SQLiteDatabaseFactory.InitializeDatabase(DB_NAME, di, null, sqlscripts) == null)
                {
                    // The returned false makes the channel responder refuse to start.
                    CommonDotNET.Logger.Fatal("STARTUP: could not ensure DB, DB delete and restart initiated.");
                    return false;
                }
            }

            return true;
        }
    }
}
