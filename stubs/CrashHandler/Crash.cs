// Stand-in for the outside crash-report client (no registry serves it): instead of sending a
// report to the crash-report server it writes it, with the registered application name and
// version, to a file under the user's temp folder.
using System;
using System.IO;

namespace CrashHandler
{
    public static class WebServiceConfig
    {
        internal static string AppName, Version, ProductName;

        public static void RegisterDefault(string url, string appId, string appName, string version, string productName)
        {
            AppName = appName;
            Version = version;
            ProductName = productName;
        }
    }

    public class Crash
    {
        private readonly Exception exception;
        private readonly string message;

        private Crash(Exception exception, string message)
        {
            this.exception = exception;
            this.message = message;
        }

        public static Crash Create(Exception exception, string message)
        {
            return new Crash(exception, message);
        }

        public void Send()
        {
            string path = Path.Combine(Path.GetTempPath(), "crash-report-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
            File.WriteAllText(path, WebServiceConfig.ProductName + " (" + WebServiceConfig.AppName + ") " + WebServiceConfig.Version
                + Environment.NewLine + message + Environment.NewLine + exception);
        }
    }
}
