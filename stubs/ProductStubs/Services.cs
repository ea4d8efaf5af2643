// Stand-ins for the product's error log (MsgAPI_MgrSvc), telemetry service (ZANGAPI), product
// information (ProductInfo) and configuration (CommonConfig). Settings come from environment
// variables: ZANG_PARTNER, ZANG_CLIENT_ID and ZANG_DATA_DIR.
using System;
using System.IO;
using CommonDotNET;

namespace MsgAPI_MgrSvc
{
    public static class ErrorLogger
    {
        public static void Log(string message, Exception exception = null)
        {
            Logger.Warning("ERROR {0}{1}", message, exception == null ? "" : ": " + exception);
        }
    }
}

namespace ZANGAPI
{
    /// <summary>
    /// Stand-in for the telemetry service: a licensing event is logged, not sent.
    /// </summary>
    public static class TelemetryAPI
    {
        public static void PublishLicensing(string name)
        {
            Logger.Info("Telemetry: licensing event {0}", name);
        }
    }
}

namespace ProductInfo
{
    public static class ProductInfoUtils
    {
        public enum PARTNER_IDS
        {
            NONE,
            RALVIRIX,
            SOURCE,
            RETAIL,
        }
    }

    public class ProductInfoStore
    {
        private static readonly Guid ProcessClientID = Guid.NewGuid();

        public static ProductInfoStore Instance { get; } = new ProductInfoStore();

        private ProductInfoStore() { }

        /// <summary>
        /// The setting ZANG_PARTNER (RALVIRIX, SOURCE or RETAIL); NONE when unset or unknown.
        /// </summary>
        public ProductInfoUtils.PARTNER_IDS PartnerID
        {
            get
            {
                ProductInfoUtils.PARTNER_IDS partner;
                return Enum.TryParse(Environment.GetEnvironmentVariable("ZANG_PARTNER"), true, out partner)
                    ? partner : ProductInfoUtils.PARTNER_IDS.NONE;
            }
        }

        /// <summary>
        /// The setting ZANG_CLIENT_ID when it holds a GUID, else one made for this process.
        /// </summary>
        public Guid ClientID
        {
            get
            {
                Guid id;
                return Guid.TryParse(Environment.GetEnvironmentVariable("ZANG_CLIENT_ID"), out id) ? id : ProcessClientID;
            }
        }

        public Version Version
        {
            get { return typeof(ProductInfoStore).Assembly.GetName().Version; }
        }
    }
}

namespace CommonConfig
{
    public static class RootProperties
    {
        /// <summary>
        /// The setting ZANG_DATA_DIR, else the folder "data" under the current one.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                return Environment.GetEnvironmentVariable("ZANG_DATA_DIR")
                    ?? Path.Combine(Environment.CurrentDirectory, "data");
            }
        }
    }
}
