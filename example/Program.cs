// The host's part: the product's service that loads the licensing component is not here. This
// program starts the component as that service does, sends the one request given on the command
// line through the channel client, prints the reply and stops the component.
using System;
using Google.Protobuf.WellKnownTypes;
using SBACipolla;
using ZANG_Licensing;
using ZANG_Licensing.MgrSvc;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Printed to standard error with exit code 2 when the first argument names no job, or when
        /// a feedback score is not an integer.
        /// </summary>
        private const string Usage =
            "usage: Example activate CODE [EMAIL] | check | license | delete\n" +
            "       | event TRIGGERED_BY PROTECTION PROCESS FILE_PATH HASH QUARANTINED_FILES [restored]\n" +
            "       | feedback SCORE COMPLAINT";

        public static int Main(string[] args)
        {
            // The setting CUMULUS_URL points both servers at another host, such as the stand-in.
            string url = Environment.GetEnvironmentVariable("CUMULUS_URL");
            // An unset or empty setting leaves both default addresses in place; the entries are
            // changed before the responder or LicenseManager starts.
            if (!string.IsNullOrEmpty(url))
            {
                CumulusServer.dict_ServerTypeURL[CumulusServer.ServerType.PRODUCTION] = url;
                CumulusServer.dict_ServerTypeURL[CumulusServer.ServerType.STAGING] = url;
            }

            // Both objects are disposed when the block is left, including the early return below;
            // the client is disposed first, in the reverse order of creation.
            using (var responder = new MgrSvcChannelRep())
            using (var client = new MgrSvcClient())
            {
                // The responder must hold the channel before the client can get replies; on
                // failure the program exits with 1 without calling LicenseManager.Initialize or
                // Cleanup.
                if (!responder.Initialize())
                {
                    Console.Error.WriteLine("The licensing responder did not start.");
                    return 1;
                }
                LicenseManager.Initialize();
                // Its bool result is ignored, so a refused embedded code does not stop the request
                // from the command line.
                LicenseManager.ActivateEmbeddedOTP();
                client.Initialize();

                // The exit code comes from Send: 0 once a job has been sent, 2 on bad arguments.
                int result = Send(client, args);

                // This runs only on this path and is never reached after the early return above.
                LicenseManager.Cleanup();
                return result;
            }
        }

        private static int Send(MgrSvcClient client, string[] args)
        {
            // A missing argument reads as an empty string, so "activate CODE" sends an empty Email
            // instead of failing; with no arguments, arg(0) is "" and falls through to the usage
            // text.
            Func<int, string> arg = i => i < args.Length ? args[i] : "";
            switch (arg(0))
            {
                case "activate":
                    Print(client.Activate(new Activate { OTP = arg(1), Email = arg(2) }));
                    return 0;
                case "check":
                    // CheckLicense replies with a LicenseStateResponse, not a CumulusResponse, so
                    // its reply is printed here rather than through Print.
                    LicenseStateResponse state = client.CheckLicense(new CheckLicenseState());
                    Console.WriteLine(state == null ? "no reply" : "State: " + state.State);
                    return 0;
                case "license":
                    Print(client.GetLicense(new CheckLicenseState()));
                    return 0;
                case "delete":
                    Print(client.Delete(new DeleteDevice()));
                    return 0;
                case "event":
                    int files;
                    // A missing or non-numeric count leaves files at 0, because TryParse sets its
                    // out value to 0 on failure; unlike feedback, the command still goes on.
                    int.TryParse(arg(6), out files);
                    // Timestamp.FromDateTime accepts only UTC times, which DateTime.UtcNow gives;
                    // arg(7) counts as restored only when it is exactly "restored", so any other
                    // word or none sends false.
                    Print(client.PostEvent(new Telem.Detection
                    {
                        IncidentStatus = new IncidentStatus
                        {
                            IncidentTimeUTC = Timestamp.FromDateTime(DateTime.UtcNow),
                            TriggeredBy = arg(1),
                            ProtectionName = arg(2),
                            Trigger = new Trigger { ProcessName = arg(3), FilePath = arg(4), Hash = arg(5) },
                            NumOfQuarantinedFiles = files,
                            IsUnquarantined = arg(7) == "restored",
                        }
                    }));
                    return 0;
                case "feedback":
                    int score;
                    // A score such as "high" breaks out of the switch to the usage text and exit
                    // code 2; no range is checked, so "-5" is sent as it stands.
                    if (!int.TryParse(arg(1), out score))
                        break;
                    Print(client.PostFeedbackEvent(new UI.SurveyResponse { Score = score, Complaint = arg(2) }));
                    return 0;
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        private static void Print(CumulusResponse response)
        {
            Console.WriteLine(response == null ? "no reply" : "Status: " + response.Status);
        }

        private static void Print(LicenseInfoResponse info)
        {
            if (info == null)
            {
                Console.WriteLine("no reply");
                return;
            }
            Console.WriteLine("State: {0}", info.State);
            Console.WriteLine("UserName: {0}", info.UserName);
            Console.WriteLine("DeviceID: {0}", info.DeviceID);
            Console.WriteLine("DeviceName: {0}", info.DeviceName);
            Console.WriteLine("Host: {0}", info.Host);
            Console.WriteLine("PartnerID: {0}", info.PartnerID);
            Console.WriteLine("SKU: {0}", info.SKU);
            // Secrets are shown only as present, as MgrSvcClient logs them.
            Console.WriteLine("OTP: {0}", string.IsNullOrEmpty(info.OTP) ? "" : "****");
            Console.WriteLine("LicenseKey: {0}", string.IsNullOrEmpty(info.LicenseKey) ? "" : "****");
            // With no expiration the ?. gives null and the value prints as empty; otherwise the u
            // format prints the date in sortable universal form.
            Console.WriteLine("ExpirationDateUTC: {0:u}", info.ExpirationDateUTC?.ToDateTime());
            Console.WriteLine("TrialDaysLeft: {0}", info.TrialDaysleft);
        }
    }
}
