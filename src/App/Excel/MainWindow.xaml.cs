/*
 * Lets the user pick a JPK XML file and export it to an .xlsx workbook, and sets up the window's
 * language, licence state and banner. The constructor restores the saved test option and calls
 * SetLanguage, which also runs PrepareDemo or PrepareFullVersion. On export, the header is scanned
 * with the shared reader field to get the form code, system code, schema version and variant. A
 * matching Writer and Reader pair is then chosen and the data is copied in chunks into a temporary
 * workbook, which is then saved to the chosen name. Every exit path after the wait cursor is set
 * must restore the arrow cursor, either directly or through Dispose.
 */
using JPK.App.Shared;
using JPK.Excel.Writers;
using JPK.Helpers;
using JPK.Models;
using JPK.Xml.Readers;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace JPK.App.Excel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned at the very start of each constructor run, before initialization can fail, so
        /// it refers to the most recently created window.
        /// </summary>
        public static Window CurrentInstance { get; private set; }
        /// <summary>
        /// Used only for the header scan in export_Button_Click; it is a field so Dispose can close
        /// it on each early exit of that scan.
        /// </summary>
        XmlReader reader;
        public MainWindow()
        {
            CurrentInstance = this;
            try
            {
                InitializeComponent();
                additionalTest_checkbox.IsChecked = Properties.Settings.Default.AdditionalTests;
                Title = Title + " " + AppConfig.version;
                SetLanguage();
            }
            catch (Exception e)
            {
                // Setting Owner on a window that has not been shown yet can throw in WPF, so that
                // failure is ignored and the crash dialog opens unowned; because the dialog is
                // modal, Close runs only after the user dismisses it.
                CrashReport error = new CrashReport(LanguageHelper.getName(this.Name, "msg_blad_uruchomienia"), e);
                try
                {
                    error.Owner = this;
                }
                catch
                {
                    // ignored
                }
                error.ShowDialog();
                this.Close();
            }
        }

        /// <summary>
        /// Runs at startup and after each language switch. It bolds the current language label,
        /// relabels the controls, applies the demo or licence setup, sets the title and thread
        /// culture, and sizes the window for the banner.
        /// </summary>
        private void SetLanguage()
        {
            // Any stored value other than "eng", including an empty one, highlights the Polish
            // label.
            if (Properties.Settings.Default.Language == "eng")
            {
                engLang_Label.SetValue(Control.FontWeightProperty, FontWeights.Bold);
                plLang_Label.SetValue(Control.FontWeightProperty, FontWeights.Normal);
            }
            else
            {
                engLang_Label.SetValue(Control.FontWeightProperty, FontWeights.Normal);
                plLang_Label.SetValue(Control.FontWeightProperty, FontWeights.Bold);
            }

            LanguageHelper.set(Name, export_Button);
            LanguageHelper.set(Name, jpkFileOpen_Button);
            LanguageHelper.set(Name, pomoc_link);
            LanguageHelper.set(Name, jpkFilePath_Label);
            LanguageHelper.set(Name, additionalTest_checkbox);
            // This default link text must be set before PrepareFullVersion, which may replace it
            // with the renewal message.
            appLink_Label.Text = LanguageHelper.getName(Name, "kup_pelna_wersje") + AppConfig.Client.Distributor.UrlLabel;

            // Both branches replace the whole Title, so the version suffix appended in the
            // constructor does not survive.
            if (AppConfig.Client.IsDemo)
            {
                this.PrepareDemo();
                Title = "GaldeVo Excel " + AppConfig.version + " (Demo)";
            }
            else
            {
                PrepareFullVersion();
                Title = "GaldeVo Excel " + AppConfig.version + " - " + LanguageHelper.getName(Name, "licencja_dla") + " " + AppConfig.Client.Name;
            }

            var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            // If the localized culture name is not a valid culture, the CultureInfo constructor
            // throws and the current UI culture is kept as the fallback.
            try
            {
                cultureInfo = new System.Globalization.CultureInfo(LanguageHelper.getName(Name, "culture"));
            }
            catch
            {
            }
            // Both thread cultures are set, so later number and date formatting on the UI thread
            // follows the chosen language.
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;


            // The window is 210 high with a banner and 170 without. The embedded resource name is
            // built from the distributor name and the saved language, for example
            // "JPK.Resources.<name>.banner_eng.png".
            if (AppConfig.Client.Distributor.HasBanner)
            {
                this.Height = 210;
                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().
                  GetManifestResourceStream("JPK.Resources." + AppConfig.Client.Distributor.Name + ".banner_" + Properties.Settings.Default.Language + ".png"))
                {
                    // OnLoad caching decodes the image at once, so the stream can be disposed when
                    // the using block ends.
                    this.banner_Image.Source = System.Windows.Media.Imaging.BitmapFrame.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                }
            }
            else
            {
                this.Height = 170;
            }
        }

        public void PrepareDemo()
        {
            appLink_button.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// An expired licence disables both the open and export buttons. Otherwise the label shows
        /// the remaining days, counting the end day itself.
        /// </summary>
        public void PrepareFullVersion()
        {
            license_label.Visibility = Visibility.Visible; //label licencji
            if (AppConfig.Client.LicenseEndDate.Date < DateTime.Now.Date)
            {
                license_label.Content = LanguageHelper.getName(Name, "msg_licencja_wygasla");
                appLink_Label.Text = LanguageHelper.getName(Name, "msg_kup_nowa");
                appLink_button.Visibility = Visibility.Visible;
                this.jpkFileOpen_Button.IsEnabled = false;
                this.export_Button.IsEnabled = false;
            }
            else
            {
                // Example: if the licence ends on the 10th and today is the 8th, the difference is
                // 2 days, plus 1 gives 3. If it ends today, the result is 1 and the singular word
                // is used.
                int day = (int)AppConfig.Client.LicenseEndDate.Date.Subtract(DateTime.Now.Date).TotalDays + 1;
                license_label.Content = LanguageHelper.getName(Name, "msg_licencja_wazna_przez") + day
                    + (day == 1 ? LanguageHelper.getName(Name, "msg_dzien") : LanguageHelper.getName(Name, "msg_dni"));
                // This is true when fewer than 14 days separate today from the end date, which
                // means the label shows 14 days or fewer. For example, if the licence ends on the
                // 20th, the renewal link appears from the 7th.
                if (AppConfig.Client.LicenseEndDate.AddDays(-14).Date < DateTime.Now.Date)
                {
                    appLink_Label.Text = LanguageHelper.getName(Name, "msg_kup_nowa");
                    appLink_button.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// If the dialog is cancelled, the text box keeps its previous path.
        /// </summary>
        private void jpkFileOpen_Button_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                DefaultExt = ".xml",
                Filter = LanguageHelper.getName(Name, "plik_xml")
            };

            bool? result = fileDialog.ShowDialog();

            if (result == true)
            {
                string filePath = fileDialog.FileName;
                jpkFilePath_TextBox.Text = filePath;
                jpkFilePath_TextBox.ScrollToEnd();
                // Puts the caret at the end, measures that character's rectangle and scrolls to
                // its right edge, so the file name at the end of a long path stays visible.
                jpkFilePath_TextBox.CaretIndex = jpkFilePath_TextBox.Text.Length;
                Rect rect = jpkFilePath_TextBox.GetRectFromCharacterIndex(jpkFilePath_TextBox.CaretIndex);
                jpkFilePath_TextBox.ScrollToHorizontalOffset(rect.Right);
            }
        }

        /// <summary>
        /// Returns only a file name, not a path, in the chosen JPK file's directory: the first of
        /// "name.xlsx", "name (1).xlsx", "name (2).xlsx" and so on that does not exist yet. For
        /// example, if jpk.xlsx and jpk (1).xlsx exist, it returns "jpk (2).xlsx".
        /// </summary>
        private string GetDefaultXmlName()
        {
            int i = 1;
            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(this.jpkFilePath_TextBox.Text);
            string directoryName = Path.GetDirectoryName(this.jpkFilePath_TextBox.Text);
            if (!File.Exists(Path.Combine(directoryName, string.Format("{0}.xlsx", filenameWithoutExtension))))
                return string.Format("{0}.xlsx", filenameWithoutExtension);
            while (File.Exists(Path.Combine(directoryName, string.Format("{0} ({1}).xlsx", filenameWithoutExtension, i))))
                ++i;
            return string.Format("{0} ({1}).xlsx", (object)filenameWithoutExtension, (object)i);
        }

        private void export_Button_Click(object sender, RoutedEventArgs e)
        {
            // Returns before any cursor change, so nothing needs restoring here.
            if (!File.Exists(jpkFilePath_TextBox.Text))
            {
                MessageBox.Show(LanguageHelper.getName(Name, "msg_brak_pliku"), LanguageHelper.getName(Name, "msg_brak_pliku"));
                return;
            }

            if (jpkFilePath_TextBox.Text == "")
            {
                MessageBox.Show(LanguageHelper.getName(Name, "msg_blad_odczytu_jpk"), LanguageHelper.getName(Name, "msg_blad_odczytu_xml"));
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                OverwritePrompt = false,
                DefaultExt = ".xlsx",
                Filter = LanguageHelper.getName(Name, "plik_skoroszyt"),
                FileName = GetDefaultXmlName()
            };
            string excelFilename = "";
            // Cancelling the save dialog ends the export without reading the file.
            if (saveFileDialog.ShowDialog() != true)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                return;
            }
            // From here on, each exit must put the arrow cursor back: Dispose does it for header
            // failures, the generic catch does it for generation errors, and the last line does it
            // otherwise.
            Mouse.OverrideCursor = Cursors.Wait;
            excelFilename = saveFileDialog.FileName;
            // naglowek
            try
            {
                this.reader = XmlReader.Create(this.jpkFilePath_TextBox.Text);
            }
            catch (Exception ex)
            {
                this.Dispose();
                new CrashReport(LanguageHelper.getName(Name, "msg_blad_odczytu_xml"), ex).ShowDialog();
                return;
            }

            string jpkType = "";
            string principalVer = "";
            string principalVariant = "";
            string code = "";
            // errorMsg records how far the header scan got: no header, then no form code, then the
            // invalid-code text with the type that was read. A non-XML failure reports that stage,
            // and an unsupported type reuses it.
            string errorMsg = LanguageHelper.getName(Name, "msg_brak_naglowek");
            try
            {
                // The outer loop skips forward to the first Naglowek start tag. The break after
                // the inner loop stops reading there, so the rest of the file is not scanned. If
                // no header exists, all four values stay empty strings.
                while (this.reader.Read())
                {
                    this.reader.MoveToContent();
                    if (!(this.reader.LocalName == "Naglowek") || this.reader.NodeType == XmlNodeType.EndElement)
                        continue;
                    errorMsg = LanguageHelper.getName(Name, "msg_brak_kod");
                    // Reads the header's children up to its closing tag. GetAttribute gives null
                    // for a missing attribute, and ReadString consumes the element's text and
                    // moves the reader forward.
                    while (this.reader.Read())
                    {
                        if (this.reader.LocalName == "Naglowek" && this.reader.NodeType == XmlNodeType.EndElement)
                            break;
                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            switch (this.reader.LocalName)
                            {
                                case "KodFormularza":
                                    principalVer = this.reader.GetAttribute("wersjaSchemy");
                                    code = this.reader.GetAttribute("kodSystemowy");
                                    jpkType = this.reader.ReadString();
                                    errorMsg = LanguageHelper.getName(Name, "msg_niepoprawny_kod") + jpkType;
                                    break;
                                case "WariantFormularza":
                                    principalVariant = this.reader.ReadString();
                                    break;
                            }
                        }
                    }
                    break;
                }
            }
            catch (XmlException ex1)
            {
                this.Dispose();
                new CrashReport(LanguageHelper.getName(Name, "msg_bledny_plik"), ex1).ShowDialog();
                return;
            }
            catch (Exception)
            {
                this.Dispose();
                MessageBox.Show(errorMsg, LanguageHelper.getName(Name, "plik_bledny_jpk"));
                return;
            }
            // The header reader is closed before the format-specific reader opens the same file.
            if (reader != null)
                reader.Close();
            // Rejects the file before any Writer or Reader is created; the message includes the
            // form code and schema version.
            if (!Helper.checkIfSchemaIsValid(jpkType, principalVariant, principalVer))
            {
                this.Dispose();
                MessageBox.Show(LanguageHelper.getName(Name, "msg_nieobslugiwany_1") + jpkType + LanguageHelper.getName(Name, "msg_nieobslugiwany_2") + principalVer, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }
            bool supported = true;
            Writer writer = null;
            Reader rdr = null;
            try
            {
                bool eof = false;
                // Path.GetTempFileName creates an empty temporary file and returns its path. The
                // writer works in it, and the result is then saved to the user's chosen name.
                string tempFn = Path.GetTempFileName();
                // Dispatch goes by form code first. For JPK_VAT, the system-code tests come before
                // the variant tests, so a V7M or V7K file takes the V7 classes whatever its
                // variant. Variant "3" and "2" pick their own classes, and any other variant,
                // including null or empty, falls to the base VAT pair. The debug VAT branch tests
                // only the V7M code before checking variants.
                switch (jpkType)
                {
                    case "JPK_KR":
                        writer = new KrWriter(tempFn);
                        rdr = new KrReader(this.jpkFilePath_TextBox.Text, true);
                        break;
                    case "JPK_VAT":
                        if (code == "JPK_V7M (1)")
                        {
                            writer = new V7MWriter(tempFn);
                            rdr = new V7MReader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        if (code == "JPK_V7K (1)")
                        {
                            writer = new V7KWriter(tempFn);
                            rdr = new V7KReader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        if (principalVariant == "3")
                        {
                            writer = new Vat3Writer(tempFn);
                            rdr = new Vat3Reader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        if (principalVariant == "2")
                        {
                            writer = new Vat2Writer(tempFn);
                            rdr = new Vat2Reader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        writer = new VatWriter(tempFn);
                        rdr = new VatReader(this.jpkFilePath_TextBox.Text, true);
                        break;
                    case "JPK_VAT_DEBUG":
                        if (code == "JPK_V7M (1)")
                        {
                            writer = new JPK.Excel.Writers.Debug.V7MWriter(tempFn);
                            rdr = new JPK.Xml.Readers.Debug.V7MReader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        if (principalVariant == "3")
                        {
                            writer = new JPK.Excel.Writers.Debug.Vat3Writer(tempFn);
                            rdr = new JPK.Xml.Readers.Debug.Vat3Reader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        if (principalVariant == "2")
                        {
                            writer = new JPK.Excel.Writers.Debug.Vat2Writer(tempFn);
                            rdr = new JPK.Xml.Readers.Debug.Vat2Reader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        writer = new JPK.Excel.Writers.Debug.VatWriter(tempFn);
                        rdr = new JPK.Xml.Readers.Debug.VatReader(this.jpkFilePath_TextBox.Text, true);
                        break;
                    case "JPK_WB":
                        writer = new WbWriter(tempFn);
                        rdr = new WbReader(this.jpkFilePath_TextBox.Text, true);
                        break;
                    // A JPK_FA variant other than 1, 2 or 3 leaves writer and rdr null while supported
                    // stays true.
                    case "JPK_FA":
                        if (principalVariant == "1")
                        {
                            writer = new FaWriter(tempFn);
                            rdr = new FaReader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        else if (principalVariant == "2")
                        {
                            writer = new Fa2Writer(tempFn);
                            rdr = new Fa2Reader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        else if (principalVariant == "3")
                        {
                            writer = new Fa3Writer(tempFn);
                            rdr = new Fa3Reader(this.jpkFilePath_TextBox.Text, true);
                            break;
                        }
                        break;
                    case "JPK_FA_DEBUG":
                        writer = new JPK.Excel.Writers.Debug.FaWriter(tempFn);
                        rdr = new JPK.Xml.Readers.Debug.FaReader(this.jpkFilePath_TextBox.Text, true);
                        break;
                    case "JPK_MAG":
                        writer = new MagWriter(tempFn);
                        rdr = new MagReader(this.jpkFilePath_TextBox.Text, true);
                        break;
                    case "JPK_EWP":
                        writer = new EwpWriter(tempFn);
                        rdr = new EwpReader(jpkFilePath_TextBox.Text, true);
                        break;
                    case "JPK_PKPIR":
                        writer = new PkpirWriter(tempFn);
                        rdr = new PkpirReader(jpkFilePath_TextBox.Text, true);
                        break;
                    // An unknown form code shows errorMsg, which by now holds the invalid-code
                    // text with that code.
                    default:
                        supported = false;
                        MessageBox.Show(errorMsg);
                        break;
                }
                if (supported)
                {
                    // Each Read returns at most AppConfig.BufferSize worth of data as a Model. The
                    // model is written, then disposed by the using block, and LoadFinished on the
                    // last chunk ends the loop. A full garbage collection runs after each chunk,
                    // before the next read.
                    while (!eof)
                    {
                        if (rdr != null)
                        {
                            using (Model model = rdr.Read(AppConfig.BufferSize))
                            {
                                writer.Write(model);
                                eof = model.LoadFinished;
                            }
                            GC.Collect();
                        }
                    }
                    string output = null;
                    // The optional test runs on the filled writer before saving, and its text is
                    // shown at the end only when it is not empty.
                    if ((additionalTest_checkbox.IsChecked ?? false))
                        output = writer.TestData();
                    // If saving fails, no prompt appears. Demo clients get a different prompt
                    // text, and answering Yes opens the saved workbook with its associated
                    // program.
                    if (writer.SaveFileAs(excelFilename))
                    {
                        string messageBoxText = LanguageHelper.getName(Name, "msg_otworz_excel");
                        if (AppConfig.Client.IsDemo)
                            messageBoxText = LanguageHelper.getName(Name, "msg_otworz_excel_demo");
                        if (MessageBox.Show(messageBoxText, LanguageHelper.getName(Name, "msg_otwieranie"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Process.Start(excelFilename);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }
                    if (output != null && output != "")
                        MessageBox.Show(output, "", MessageBoxButton.OK);
                }
            }
            catch (NipException)
            {
                // This message is looked up without the window name, unlike the other messages.
                // The cursor is reset by the last line once the finally block has run.
                MessageBox.Show(LanguageHelper.getName("msg_brak_nip_w_licencji"), LanguageHelper.getName("excel_helper_blad"), MessageBoxButton.OK);
            }
            catch (Exception ex3)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                // The early return still runs the finally block, so the writer and reader are
                // disposed.
                var error = new CrashReport(LanguageHelper.getName(Name, "msg_blad_generowania"), ex3);
                error.Owner = this;
                error.ShowDialog();
                return;
            }
            finally
            {
                // Runs on every path out of the try, including the return inside the generic
                // catch.
                if (writer != null)
                {
                    writer.Dispose();
                }
                if (rdr != null)
                {
                    rdr.Dispose();
                }
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// A private cleanup step, not IDisposable, used on each header-scan failure. Closing is
        /// wrapped because the reader may be null or already closed when XmlReader.Create fails.
        /// The cursor reset lets these early returns leave the window usable.
        /// </summary>
        private void Dispose()
        {
            try
            {
                this.reader.Close();
            }
            catch
            {
                // ignored
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void appLink_button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the distributor's address through the shell.
            Process.Start(AppConfig.Client.Distributor.Url);
        }

        private void helpLink_button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.excel-help.example/pomoc");
        }

        private void engLang_button_Click(object sender, RoutedEventArgs e)
        {
            // The language is saved before SetLanguage runs, because SetLanguage reads it back
            // from the settings for the label weights and the banner resource name.
            Properties.Settings.Default.Language = "eng";
            Properties.Settings.Default.Save();
            SetLanguage();
        }

        private void plLang_button_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Language = "pl";
            Properties.Settings.Default.Save();
            SetLanguage();
        }

        private void main_window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window ends the whole application, including any other open windows.
            Application.Current.Shutdown();
        }

        private void additionalTest_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the checkbox state, which the constructor restores on the next start.
            Properties.Settings.Default.AdditionalTests = additionalTest_checkbox.IsChecked ?? false;
            Properties.Settings.Default.Save();
        }
    }
}
