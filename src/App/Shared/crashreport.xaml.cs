/*
 * Shows an error window with a message and the full exception text, which can be expanded or
 * collapsed, and lets the user send a report through CrashHandler or close. The constructor stores
 * the exception and message for the send step and sets the title, icon and localized labels. A
 * failure while sending is ignored, and the window closes in both cases.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using JPK.Helpers;

namespace JPK.App.Shared
{
    /// <summary>
    /// Interaction logic for CrashReport.xaml
    /// </summary>
    public partial class CrashReport : Window
    {

        /// <summary>
        /// Kept so button_Click can build the report after the window has been shown.
        /// </summary>
        Exception exception;
        string message;

        private void SetLanguage()
        {
            this.details_buttonLabel.Text = LanguageHelper.getName(this.Name, "szczegoly");
            LanguageHelper.set(this.Name, this.info_label);
            LanguageHelper.set(this.Name, this.wyslij_button);
            LanguageHelper.set(this.Name, this.anuluj_button);
        }

        public CrashReport(string message, Exception ex)
        {
            InitializeComponent();

            // Replaces the window title rather than appending to it; the demo marker is added
            // after language setup.
            this.Title = "GaldeVo Creator" + " " + AppConfig.version;

            //ikona aplikacji
            Uri iconUri = new Uri("pack://application:,,,../app/creator/creator.app.ico", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);
            SetLanguage();

            if (AppConfig.Client.IsDemo) this.Title += " (Demo)";

            this.exception = ex;
            this.message = message;

            this.message_label.Text = message;
            // ex must not be null because ToString is called on it; the result includes the type,
            // message and stack trace.
            this.details.Text = ex.ToString();
        }

        private void details_button_Click(object sender, RoutedEventArgs e)
        {
            // Only Hidden counts as collapsed: it expands to height 400, and any other visibility
            // collapses back to 190.
            if (this.details.Visibility == Visibility.Hidden)
            {
                this.Height = 400;
                this.details.Visibility = Visibility.Visible;
                this.details_buttonLabel.Text = LanguageHelper.getName(this.Name, "ukryj");
            }
            else
            {
                this.Height = 190;
                this.details.Visibility = Visibility.Hidden;
                this.details_buttonLabel.Text = LanguageHelper.getName(this.Name, "szczegoly");
            }
        }

        /// <summary>
        /// Closes without sending a report.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Builds the report from the stored exception and message; any exception while
            // creating or sending is caught, so the window still closes.
            try
            {
               CrashHandler.Crash
                    .Create(exception, message)
                    .Send();
            }
            catch { }

            this.Close();
        }
    }
}
