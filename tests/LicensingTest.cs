using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LicensingServer;
using Xunit;
using ZANG_Licensing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZANG_Licensing.Tests
{
    /// <summary>
    /// Each test gets a fresh data folder, partner SOURCE, and the refusing licensing stand-in on a
    /// free loopback port with both servers pointed at it.
    /// </summary>
    public abstract class LicensingTest : IDisposable
    {
        /// <summary>
        /// A host that the component maps back to a server type (CumulusServer.dict_URLServerType).
        /// </summary>
        protected const string ProductionHost = "https://cumulus.licensing.example";

        protected readonly RefusingLicenseServer Server;
        protected MgrSvcClient Client;
        private MgrSvcChannelRep responder;
        private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "zang-test-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<CumulusServer.ServerType, string> urls =
            new Dictionary<CumulusServer.ServerType, string>(CumulusServer.dict_ServerTypeURL);

        protected LicensingTest()
        {
            Environment.SetEnvironmentVariable("ZANG_DATA_DIR", dataDirectory);
            Environment.SetEnvironmentVariable("ZANG_PARTNER", "SOURCE");

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new RefusingLicenseServer(url);
            CumulusServer.dict_ServerTypeURL[CumulusServer.ServerType.PRODUCTION] = url;
            CumulusServer.dict_ServerTypeURL[CumulusServer.ServerType.STAGING] = url;
        }

        /// <summary>
        /// Starts the component as the host does (example/Program.cs) and joins the channel.
        /// </summary>
        protected void Start()
        {
            responder = new MgrSvcChannelRep();
            Assert.True(responder.Initialize());
            LicenseManager.Initialize();
            LicenseManager.ActivateEmbeddedOTP();
            Client = new MgrSvcClient();
            Client.Initialize();
        }

        /// <summary>
        /// Credentials as a successful activation against the production server leaves them.
        /// </summary>
        protected static UserCredentials Credentials()
        {
            return new UserCredentials
            {
                Host = ProductionHost, PartnerID = "SOURCE", DeviceID = "device-1", DeviceName = "pc",
                UserName = "Bob", Password = "pw", AuthToken = "token", ReAuthToken = "re-token",
            };
        }

        protected static int? DaysRemaining => new LicensingRegistry().LicenseDaysRemaining;

        protected static DateTime StoredDate(CumulusStorage.CumulusKeys key)
        {
            return CumulusStorage.Instance.GetDateTimeProperty(key);
        }

        public void Dispose()
        {
            Client?.Dispose();
            responder?.Dispose();
            Server.Dispose();
            foreach (var url in urls)
                CumulusServer.dict_ServerTypeURL[url.Key] = url.Value;
            if (Directory.Exists(dataDirectory))
                Directory.Delete(dataDirectory, true);
        }
    }
}
