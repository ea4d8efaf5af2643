// Stand-in for the licensing server ("Cumulus"). A licence server's stand-in always refuses:
// every request on every path is answered with the status AUTH_FAILED, and no token or licence.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicensingServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        private const string Refusal =
            "{\"status\":{\"status\":\"AUTH_FAILED\",\"status_description\":\"Refused by the licensing stand-in\"}}";

        private readonly HttpListener listener = new HttpListener();
        private int requests;

        /// <summary>
        /// Starts answering on the loopback address given, such as http://127.0.0.1:8765.
        /// </summary>
        public RefusingLicenseServer(string url)
        {
            listener.Prefixes.Add(url.TrimEnd('/') + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// How many requests have been refused.
        /// </summary>
        public int Requests => requests;

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    using (var reader = new StreamReader(context.Request.InputStream))
                        reader.ReadToEnd();
                    Interlocked.Increment(ref requests);
                    byte[] body = Encoding.UTF8.GetBytes(Refusal);
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    Console.WriteLine("Refused {0} {1}", context.Request.HttpMethod, context.Request.Url.AbsolutePath);
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException)
                {
                    Console.Error.WriteLine("Request failed: {0}", e.Message);
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Serves on the address given (default http://127.0.0.1:8765) until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8765";
            using (new RefusingLicenseServer(url))
            {
                Console.WriteLine("Licensing stand-in refusing every request on {0}", url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
