// Stand-in for the product's CommonDotNET library: the logging, disposal and conversion helpers
// that the licensing component calls. Log lines go to standard error.
using System;
using System.Runtime.CompilerServices;

namespace CommonDotNET
{
    public static class Logger
    {
        public static void Info(string format, params object[] args) { Write("INFO", format, args); }

        public static void Warning(string format, params object[] args) { Write("WARNING", format, args); }

        public static void Fatal(string format, params object[] args) { Write("FATAL", format, args); }

        /// <summary>
        /// A message without arguments is written as it is, since it may hold braces (JSON).
        /// </summary>
        private static void Write(string level, string format, object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.Error.WriteLine("{0:u} {1} {2}", DateTime.UtcNow, level, text);
        }
    }

    public static class DotNetUtils
    {
        /// <summary>
        /// Disposes the object and clears the caller's reference to it.
        /// </summary>
        public static void SafeDispose<T>(ref T obj) where T : class, IDisposable
        {
            T disposing = obj;
            obj = null;
            SafeDispose(disposing);
        }

        /// <summary>
        /// Disposes the object if there is one; a failure is logged, not thrown.
        /// </summary>
        public static void SafeDispose(IDisposable obj)
        {
            try
            {
                obj?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Warning("Dispose failed: {0}", e);
            }
        }
    }

    public static class Extensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unix seconds to a UTC date; null stays null.
        /// </summary>
        public static DateTime? ToUtcDateTime(this long? unixSeconds)
        {
            return unixSeconds.HasValue ? UnixEpoch.AddSeconds(unixSeconds.Value) : (DateTime?)null;
        }

        /// <summary>
        /// Prefixes the text with the name of the calling method.
        /// </summary>
        public static string AddCaller(this string text, [CallerMemberName] string caller = "")
        {
            return caller + ": " + text;
        }
    }
}
