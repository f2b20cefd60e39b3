using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using JPK.App.Excel;

namespace GaldeVo.Excel
{
    /// <summary>
    /// Start of GaldeVo Excel: opens the export window, with the culture and the crash report of
    /// GaldeVo Creator's start, and registers its crash-report client as that start does.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            CrashHandler.WebServiceConfig.RegisterDefault("https://crashreports.example/crashes/report",
                    "CRASH_REPORT_APP_ID_PLACEHOLDER", "GaldeVo", JPK.AppConfig.version + (JPK.AppConfig.Client.IsDemo ? " (Demo)" : ""), "GaldeVo Excel");
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            JPK.App.Shared.CrashReport report = new JPK.App.Shared.CrashReport(JPK.Helpers.LanguageHelper.getName("main_window", "msg_blad_generowania"), e);
            report.ShowDialog();
        }

        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            new MainWindow().Show();
        }
    }
}
