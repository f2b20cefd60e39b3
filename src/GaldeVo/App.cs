using System;
using System.Windows;
using System.Globalization;
using System.Threading;
using JPK;
using JPK.App.Creator;

namespace GaldeVo
{
    public class App : Application
    {
        MainWindow mainView;
        public App()
        {
            CrashHandler.WebServiceConfig.RegisterDefault("https://crashreports.example/crashes/report",
                    "CRASH_REPORT_APP_ID_PLACEHOLDER", "GaldeVo", AppConfig.version + (AppConfig.Client.IsDemo ? " (Demo)" : ""), "GaldeVo Creator");
        }

        /// <summary>
        /// Wyświetla okno z formularzem wiadomości o unhandled exception
        /// </summary>
        /// <param name="sender">Obiekt źródło eventu</param>
        /// <param name="args">Argumenty eventu</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            JPK.App.Shared.CrashReport report = new JPK.App.Shared.CrashReport(JPK.Helpers.LanguageHelper.getName("main_window", "msg_blad_generowania"), e);
            report.ShowDialog();
        }

        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }

        /// <summary>
        /// Uruchamia główne okno aplikacji
        /// </summary>
        /// <param name="e">Zdarzenie</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            CultureInfo lastCult = CultureInfo.CurrentUICulture;

            try
            {
                lastCult = new CultureInfo("pl-PL");
            }
            catch
            {
            }

            try
            {
				MainWindow window = new MainWindow();
                // Włączam main window
				window.Show();
                window.DataContext = window;
            }
            catch (Exception)
            {
                
            }

            Thread.CurrentThread.CurrentCulture = lastCult;
            Thread.CurrentThread.CurrentUICulture = lastCult;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);            
        }        

        /// <summary>
        /// Przy wyjściu z programu
        /// </summary>
        /// <param name="e">Argumenty zdarzenia</param>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                mainView.Close();
            }
            catch
            {
            }
            base.OnExit(e);
        }
    }
}
