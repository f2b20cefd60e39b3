/*
 * A main window that builds JPK spreadsheet templates, converts filled workbooks into JPK XML
 * files and converts JPK XML files back into workbooks. At startup, SetLanguage applies the
 * language, licence state and distributor banner, then the entity combo box and the recent-file
 * menus are filled. Both conversions follow the same steps. They check that the file exists and is
 * free, read the header to get the structure name, variant and schema version, and check these
 * with Helper.checkIfSchemaIsValid. They then pick a matching reader and writer in a switch, run
 * them, and record both files in the recent lists of the selected entity. Every recent-file lookup
 * is keyed by the entity selected in nip_comboBox, so most handlers need a selected item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using JPK.App.Shared;
using JPK.Properties;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using JPK.Models;
using JPK.Templates;
using Microsoft.Win32;
using OfficeOpenXml;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using ExcelDebugWriters = JPK.Excel.Writers.Debug;
using XmlReaders = JPK.Xml.Readers;
using XmlDebugReaders = JPK.Xml.Readers.Debug;
using XmlWriters = JPK.Xml.Writers;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using TextBlock = System.Windows.Controls.TextBlock;

namespace JPK.App.Creator
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the XmlReader that exportToExcel uses to scan a JPK file header; Dispose closes
        /// it. exportToJpk declares a local variable with the same name, which hides this field
        /// inside that method.
        /// </summary>
        private XmlReader reader;
        /// <summary>
        /// Reapplies all language-dependent state: label weights, control texts, the title, the
        /// licence or demo state, the thread cultures and the banner. It runs from the constructor
        /// and again after each language button, so everything it sets must be safe to repeat.
        /// </summary>
        private void SetLanguage()
        {
            // Only the exact value "eng" selects English; any other stored value, including an
            // empty one, bolds the Polish label instead.
            if (Properties.Settings.Default.Language == "eng")
            {
                engLang_Label.SetValue(FontWeightProperty, FontWeights.Bold);
                plLang_Label.SetValue(FontWeightProperty, FontWeights.Normal);
            }
            else
            {
                engLang_Label.SetValue(FontWeightProperty, FontWeights.Normal);
                plLang_Label.SetValue(FontWeightProperty, FontWeights.Bold);
            }

            // Each language switch clears the VAT-3 conversion choice, not only the first call at
            // startup.
            convert_to_jpk_vat_3_checkbox.IsChecked = false;

            // If the client may not see Excel conversion, the JPK-to-Excel button and all three
            // conversion checkboxes are hidden. The remaining export button is centered in the
            // freed row. exportToExcel also checks ShowExcel before it honours any checkbox.
            if (!AppConfig.Client.ShowExcel)
            {
                jpkToExcel_SplitButton.Visibility = Visibility.Hidden;
                excelToJpk_SplitButton.HorizontalAlignment = HorizontalAlignment.Center;
                convert_to_jpk_vat_3_checkbox.Visibility = Visibility.Hidden;
                convert_to_jpk_v7m_checkbox.Visibility = Visibility.Hidden;
                convert_to_jpk_v7k_checkbox.Visibility = Visibility.Hidden;
            }

            // Each control is passed to LanguageHelper.set together with this window's Name. A new
            // control that needs localized text has to be added to this list.
            LanguageHelper.set(Name, newTemplate_SplitButton);
            LanguageHelper.set(Name, openFile_SplitButton);
            LanguageHelper.set(Name, excelToJpk_SplitButton);
            LanguageHelper.set(Name, jpkToExcel_SplitButton);
            LanguageHelper.set(Name, przygotuj_groupBox);
            LanguageHelper.set(Name, przetworz_groupBox);
            LanguageHelper.set(Name, podmiotEdit_button);
            LanguageHelper.set(Name, pomoc_link);
            LanguageHelper.set(Name, additionalTest_checkbox);
            LanguageHelper.set(Name, convert_to_jpk_vat_3_checkbox);
            LanguageHelper.set(Name, convert_to_jpk_v7m_checkbox);
            LanguageHelper.set(Name, convert_to_jpk_v7k_checkbox);
            LanguageHelper.set(Name, nip_label);

            // The purchase link text is a localized prefix followed by the distributor's URL
            // label. PrepareFullVersion may overwrite it below with the renewal text.
            appLink_Label.Text = LanguageHelper.getName(Name, "kup_pelna_wersje") + AppConfig.Client.Distributor.UrlLabel;

            // Both branches rebuild the new-template menu. The demo title carries a demo suffix.
            // The full title carries the licensed client name, and only the full version shows the
            // remaining licence days and can disable the action buttons.
            if (AppConfig.Client.IsDemo)
            {
                PrepareDemo();
                Title = "GaldeVo Creator " + AppConfig.version + " (Demo)";
            }
            else
            {
                PrepareFullVersion();
                Title = "GaldeVo Creator " + AppConfig.version + " - " + LanguageHelper.getName(Name, "licencja_dla") + " " + AppConfig.Client.Name;
            }

            var culture = CultureInfo.CurrentUICulture; // Get current culture
            // If the language section holds no valid culture name, the CultureInfo constructor
            // throws and the current UI culture is kept. Both thread cultures are then set, so
            // formatting and resource lookups follow the chosen language.
            try
            {
                culture = new CultureInfo(LanguageHelper.getName(Name, "culture")); // Try to use other culture info for language specified
            }
            catch // Do nothing
            {}
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The banner is an embedded PNG whose resource name is built from the distributor name
            // and the current language, so each distributor with a banner needs one image per
            // language. The window grows from 230 to 300 to make room for it.
            if (AppConfig.Client.Distributor.HasBanner)
            {
                Height = 300;
                using (var fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("JPK.Resources." + AppConfig.Client.Distributor.Name + ".banner_" + Properties.Settings.Default.Language + ".png"))
                {
                    // BitmapCacheOption.OnLoad decodes the whole image at once, so the bitmap
                    // stays usable after the using block disposes the resource stream.
                    banner_Image.Source = BitmapFrame.Create(fileStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            else
            {
                Height = 230;
            }
        }
        /// <summary>
        /// Rebuilds the new-template menu from scratch, so repeated calls never duplicate items. It
        /// adds one item for each JpkProp entry not in ExcludedList and shows underscores in the
        /// description as spaces. The demo version also always shows the purchase link button.
        /// </summary>
        public void PrepareDemo()
        {
            // Removes items one at a time from the front until the collection is empty. This
            // leaves the menu blank before the loop below refills it.
            while ((newTemplate_SplitButton.MenuItemsSource.Count) > 0)
            {
                newTemplate_SplitButton.MenuItemsSource.RemoveAt(0);
            }

            foreach (var item in JpkProp.Values)
            {
                if (!JpkProp.ExcludedList.Contains(item.Key))
                {
                    var menu_item = new MenuItem
                    {
                        Header = item.Value.Description.Replace("_", " ")
                    };
                    // Since C# 5 each foreach iteration has its own item variable, so every
                    // handler passes its own entry's key to new_button_Click.
                    menu_item.Click += ((sender, e) =>
                    {
                        new_button_Click(sender, e, item.Key);
                    });
                    newTemplate_SplitButton.MenuItemsSource.Add(menu_item);
                }
            }
            appLink_button.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Builds the same menu as PrepareDemo, then shows the licence label. The label either
        /// reports that the licence has expired or shows how many days are left.
        /// </summary>
        public void PrepareFullVersion()
        {
            while ((newTemplate_SplitButton.MenuItemsSource.Count) > 0)
            {
                newTemplate_SplitButton.MenuItemsSource.RemoveAt(0);
            }

            foreach (var item in JpkProp.Values)
            {
                if (!JpkProp.ExcludedList.Contains(item.Key))
                {
                    var menu_item = new MenuItem
                    {
                        Header = item.Value.Description.Replace("_", " ")
                    };
                    menu_item.Click += ((sender, e) =>
                    {
                        new_button_Click(sender, e, item.Key);
                    });
                    newTemplate_SplitButton.MenuItemsSource.Add(menu_item);
                }
            }

            license_label.Visibility = Visibility.Visible;
            // Only dates are compared, so a licence that ends today is still valid all day. Once
            // it has expired, the renewal text and link are shown and all five action buttons are
            // disabled. The language buttons still work.
            if (AppConfig.Client.LicenseEndDate.Date < DateTime.Now.Date)
            {
                license_label.Content = LanguageHelper.getName(Name, "msg_licencja_wygasla");
                appLink_Label.Text = LanguageHelper.getName(Name, "msg_kup_nowa");
                appLink_button.Visibility = Visibility.Visible;
                podmiotEdit_button.IsEnabled = false;
                newTemplate_SplitButton.IsEnabled = false;
                openFile_SplitButton.IsEnabled = false;
                excelToJpk_SplitButton.IsEnabled = false;
                jpkToExcel_SplitButton.IsEnabled = false;
            }
            else
            {
                // The count includes today. An end date of today gives 0 + 1 = 1, which uses the
                // singular day word. An end date of tomorrow gives 2, which uses the plural word.
                int left = (int)(AppConfig.Client.LicenseEndDate.Date - DateTime.Now.Date).TotalDays + 1;
                license_label.Content = LanguageHelper.getName(Name, "msg_licencja_wazna_przez") + left + ((left == 1) ? LanguageHelper.getName(Name, "msg_dzien") : LanguageHelper.getName(Name, "msg_dni"));
                // The renewal prompt appears when the end date minus 14 days falls before today.
                // With 13 days to go (left = 14) it shows; with 14 days to go (left = 15) it does
                // not.
                if (AppConfig.Client.LicenseEndDate.AddDays(-14).Date < DateTime.Now.Date)
                {
                    appLink_Label.Text = LanguageHelper.getName(Name, "msg_kup_nowa");
                    appLink_button.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Rebuilds the three recent-file menus for the selected entity. The workbook list feeds
        /// both the open menu and the Excel-to-JPK menu, and the JPK list feeds the JPK-to-Excel
        /// menu. The method calls SelectedItem.ToString(), so an entity must be selected before it
        /// runs.
        /// </summary>
        public void LoadRecentFiles()
        {
            openFile_SplitButton.MenuItemsSource.Clear();
            excelToJpk_SplitButton.MenuItemsSource.Clear();
            jpkToExcel_SplitButton.MenuItemsSource.Clear();

            List<RecentFileModel> list = new RecentFileList().GetData(nip_comboBox.SelectedItem.ToString(), "xlsx");

            // Walks the list from its last entry to its first, so the last path returned by
            // GetData becomes the top menu item. For example, a list [a, b, c] gives the menu c,
            // b, a.
            for (int i = list.Count; i != 0; i--)
            {
                MenuItem MergMenuItm = new MenuItem();
                MergMenuItm.Header = list[i - 1].Path;
                // The path is copied into a local inside the loop, so each click handler keeps its
                // own path. A handler that captured i would instead read i after the loop ends.
                string tmpPath = list[i - 1].Path;
                MergMenuItm.Click += ((o, e) =>
                {
                    openXlsxFile(tmpPath);
                });
                openFile_SplitButton.MenuItemsSource.Add(MergMenuItm);
            }

            // This is a second pass over the same workbook list. Here a click converts the
            // workbook to JPK with XML validation on, instead of opening it.
            for (int i = list.Count; i != 0; i--)
            {
                MenuItem MergMenuItm = new MenuItem();
                MergMenuItm.Header = list[i - 1].Path;
                string tmpPath = list[i - 1].Path;
                MergMenuItm.Click += ((o, e) =>
                {
                    exportToJpk(tmpPath, true);
                });
                excelToJpk_SplitButton.MenuItemsSource.Add(MergMenuItm);
            }

            // The list variable is reused for the JPK entries of the same entity. These feed only
            // the JPK-to-Excel menu.
            list = new RecentFileList().GetData(nip_comboBox.SelectedItem.ToString(), "jpk");
        
            for (int i = list.Count; i != 0; i--)
            {
                MenuItem MergMenuItm = new MenuItem();
                MergMenuItm.Header = list[i - 1].Path;
                string tmpPath = list[i - 1].Path;
                MergMenuItm.Click += ((o, e) =>
                {
                    exportToExcel(tmpPath);
                });
                jpkToExcel_SplitButton.MenuItemsSource.Add(MergMenuItm);
            }
        }
        /// <summary>
        /// Any exception during startup shows a crash report owned by this window and then closes
        /// it. This covers settings, licence, the entity list and the recent files. Index 0 is
        /// selected before LoadRecentFiles because that method reads the selected entity.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                additionalTest_checkbox.IsChecked = Properties.Settings.Default.AdditionalTests;
                Title += " " + AppConfig.version;
                SetLanguage();
                nip_comboBox.ItemsSource = new PodmiotList().GetNames();
                nip_comboBox.SelectedIndex = 0;

                LoadRecentFiles();
            }
            catch (Exception ex)
            {
                new CrashReport(LanguageHelper.getName(Name, "msg_blad_uruchomienia"), ex) { Owner = this }.ShowDialog();
                Close();
            }
        }
        /// <summary>
        /// Opens the distributor's URL through the shell. Any failure is swallowed, so the click
        /// then does nothing.
        /// </summary>
        private void appLink_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(AppConfig.Client.Distributor.Url);
            }
            catch { }
        }
        /// <summary>
        /// Opens the entity editor modally for the entity currently selected in the combo box.
        /// </summary>
        private void podmiotEdit_button_Click(object sender, RoutedEventArgs e)
        {
            new PodmiotWindow(nip_comboBox.SelectedItem.ToString()) { Owner = this }.ShowDialog();
        }
        /// <summary>
        /// Closes the header XmlReader field if one was created and restores the normal cursor.
        /// exportToExcel calls it on its early exits after the reader has been created.
        /// </summary>
        private void Dispose()
        {
            reader?.Close();
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// Creates a template of the chosen JPK type for the selected entity, then refreshes the
        /// recent menus. Only ExcelWorksheetException is caught and its message shown; any other
        /// exception leaves this handler.
        /// </summary>
        private void new_button_Click(object sender, RoutedEventArgs e, JpkType type)
        {
            try
            {
                var creator = new TemplateCreator();
                creator.CreateNewFile(nip_comboBox.SelectedItem.ToString(), type, true);
                LoadRecentFiles();
            }
            catch (ExcelWorksheetException ewex)
            {
                MessageBox.Show(ewex.Message, LanguageHelper.getName(Name, "msg_bledny_plik"));
            }
        }
        /// <summary>
        /// Opens the new-template dialog modally for the selected entity and rebuilds the recent
        /// menus after it closes.
        /// </summary>
        private void newTemplate_SplitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            new NewTemplateWindow(nip_comboBox.SelectedValue.ToString()) { Owner = this }.ShowDialog();
            LoadRecentFiles();
        }
        private void openFile_SplitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button face opens a file picker; the recent-file items under it call
            // openXlsxFile directly with a stored path.
            var dialog = new OpenFileDialog();
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
            {
                // The picker starts in a fixed subfolder of the user's Documents folder.
                // GetFullPath normalizes the joined path.
                dialog.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\");
            }
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = LanguageHelper.getName(Name, "plik_skoroszyt");

            var result = dialog.ShowDialog();
            if (result == true)
            {
                string excelFilePath = dialog.FileName;
                openXlsxFile(excelFilePath);
            }
        }
        /// <summary>
        /// Asks for a workbook. A cancel returns without side effects; otherwise this runs the same
        /// conversion, with validation on, as the recent-file items.
        /// </summary>
        private void excelToJpk_SplitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var excelFilePath = "";
            var dialog = new OpenFileDialog();
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
            {
                dialog.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\");
            }
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = LanguageHelper.getName(Name, "plik_skoroszyt");
            var result = dialog.ShowDialog();
            if (result == true)
            {
                excelFilePath = dialog.FileName;
            }
            else
            {
                return; // Cancel
            }
            exportToJpk(excelFilePath, true);
        }
        /// <summary>
        /// Asks for a JPK XML file. A cancel returns at once; otherwise this runs the same
        /// conversion as the recent-file items.
        /// </summary>
        private void jpkToExcel_SplitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var jpkFilePath = "";

            var dialog = new OpenFileDialog();
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
            {
                dialog.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\");
            }
            dialog.DefaultExt = ".xml";
            dialog.Filter = LanguageHelper.getName(Name, "plik_xml");
            var result = dialog.ShowDialog();

            if (result == true)
            {
                jpkFilePath = dialog.FileName;
            }
            else
            {
                return; // Cancel
            }
            exportToExcel(jpkFilePath);
        }
        /// <summary>
        /// Checks a workbook and opens it in the program associated with its extension. The file
        /// must exist, must not be locked, and must declare a supported structure, variant and
        /// schema version in its header sheet. Only after that is it recorded as a recent workbook.
        /// </summary>
        private void openXlsxFile(string excelFilePath)
        {
            // A path that no longer exists is removed from the workbook recent list and the menus
            // are rebuilt before the message, so the stale entry disappears right away.
            if (!File.Exists(excelFilePath))
            {
                new RecentFileList().RemoveFile(excelFilePath, nip_comboBox.SelectedItem.ToString(), "xlsx");
                LoadRecentFiles();
                MessageBox.Show(LanguageHelper.getName(Name, "msg_brak_pliku"), LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            // A workbook held open elsewhere cannot be read, so the method shows a message and
            // returns once the user presses OK.
            if (IsFileLocked(new FileInfo(excelFilePath)))
            {
                if (MessageBox.Show(LanguageHelper.getName("main_window_msg_blad_odczytu_excel"), LanguageHelper.getName("msg_blad"), MessageBoxButton.OK) == MessageBoxResult.OK) return;
            }

            var version = "";
            var jpkName = "";
            var formVariant = "";

            // This generic message is used for any failure other than ExcelWorksheetException,
            // whose own message is shown instead.
            string errorMessage = LanguageHelper.getName(Name, "msg_bledny_plik");
            try
            {
                var excelPackage = new ExcelPackage(new FileInfo(excelFilePath));
                var helper = new JPK.Helpers.ExcelHelper();
                // Reads the header sheet: B5 holds the structure name, B7 the schema version and
                // B8 the variant. B6 is not needed just to open the file.
                var ws = helper.getWorkSheet(excelPackage.Workbook, 1, "Nagłówek");
                jpkName = ws.GetRange("B5").ToString();
                version = ws.GetRange("B7").ToString();
                formVariant = ws.GetRange("B8").ToString();
            }
            catch (ExcelWorksheetException ewex)
            {
                MessageBox.Show(ewex.Message, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }
            catch (Exception)
            {
                MessageBox.Show(errorMessage, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            // An unsupported combination stops here, before the workbook is opened or added to the
            // recent list.
            if (!Helper.checkIfSchemaIsValid(jpkName, formVariant, version))
            {
                MessageBox.Show(LanguageHelper.getName(Name, "msg_nieobslugiwany_1") + jpkName + LanguageHelper.getName(Name, "msg_nieobslugiwany_2") + version, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            // Passing a document path to Process.Start opens it in the program associated with
            // .xlsx.
            System.Diagnostics.Process.Start(excelFilePath);
            new RecentFileList().AddFile(excelFilePath, nip_comboBox.SelectedItem.ToString(), "xlsx");
            LoadRecentFiles();
            return;
        }
        /// <summary>
        /// Converts a filled workbook into a JPK XML file. It checks the file, reads and verifies
        /// the header, and picks a reader, writer and validator. It then builds an intermediate XML
        /// file, validates it and asks where to save it. Both files are recorded in the recent
        /// lists. The wait cursor is always restored in finally.
        /// </summary>
        private void exportToJpk(string excelFilePath, bool validateXml)
        {
            if (!File.Exists(excelFilePath))
            {
                // A missing workbook is dropped from the recent workbook list of the selected
                // entity, and the menus are rebuilt before the message.
                new RecentFileList().RemoveFile(excelFilePath, nip_comboBox.SelectedItem.ToString(), "xlsx");
                LoadRecentFiles();
                MessageBox.Show(LanguageHelper.getName(Name, "msg_brak_pliku"), LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            if (IsFileLocked(new FileInfo(excelFilePath)))
            {
                if (MessageBox.Show(LanguageHelper.getName("main_window_msg_blad_odczytu_excel"), LanguageHelper.getName("msg_blad"), MessageBoxButton.OK) == MessageBoxResult.OK) return;
            }

            var version = "";
            var jpk_type = "";
            var jpkName = "";
            var formVariant = "";

            string errorMessage = LanguageHelper.getName(Name, "msg_bledny_plik");
            try
            {
                var excelPackage = new ExcelPackage(new FileInfo(excelFilePath));
                var helper = new JPK.Helpers.ExcelHelper();
                var ws = helper.getWorkSheet(excelPackage.Workbook, 1, "Nagłówek");
                jpkName = ws.GetRange("B5").ToString();
                // B6 holds the form type, which tells V7M and V7K apart inside JPK_VAT. B5 alone
                // cannot do this.
                jpk_type = ws.GetRange("B6").ToString();
                version = ws.GetRange("B7").ToString();
                formVariant = ws.GetRange("B8").ToString();
            }
            catch (ExcelWorksheetException)
            {
                // Unlike openXlsxFile, a worksheet error here shows a fixed template message
                // instead of the exception text.
                MessageBox.Show(LanguageHelper.getName("msg_bledny_szablon"), LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }
            catch (Exception)
            {
                MessageBox.Show(errorMessage, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            if (!Helper.checkIfSchemaIsValid(jpkName, formVariant, version))
            {
                MessageBox.Show(LanguageHelper.getName(Name, "msg_nieobslugiwany_1") + jpkName + LanguageHelper.getName(Name, "msg_nieobslugiwany_2") + version, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            // The wait cursor is set only after all checks have passed. Every later exit passes
            // through the finally block, which resets it.
            Mouse.OverrideCursor = Cursors.Wait;

            XmlWriters.Writer writer = null;
            ExcelReaders.Reader reader = null;
            Validator validator = null;

            try
            {
                // Chooses the reader, writer and validator from the structure name. For JPK_VAT
                // the B6 type is checked first, so V7M and V7K win whatever the variant. After
                // that, variant 3, variant 2, and then the oldest VAT classes are tried. For
                // example, "JPK_VAT" with type "JPK_V7K (1)" and variant "1" gets the V7K classes.
                switch (jpkName)
                {
                    case "JPK_KR":
                        reader = new ExcelReaders.KrReader(excelFilePath);
                        writer = new XmlWriters.KrWriter(excelFilePath);
                        validator = new KrValidator(excelFilePath);
                        break;
                    case "JPK_VAT":
                        if (jpk_type == "JPK_V7M (1)")
                        {
                            reader = new ExcelReaders.V7MReader(excelFilePath);
                            writer = new XmlWriters.V7MWriter(excelFilePath);
                            validator = new V7MValidator(excelFilePath);
                        }
                        else if (jpk_type == "JPK_V7K (1)")
                        {
                            reader = new ExcelReaders.V7KReader(excelFilePath);
                            writer = new XmlWriters.V7KWriter(excelFilePath);
                            validator = new V7KValidator(excelFilePath);
                        }
                        else if (formVariant == "3")
                        {
                            reader = new ExcelReaders.Vat3Reader(excelFilePath);
                            writer = new XmlWriters.Vat3Writer(excelFilePath);
                            validator = new Vat3Validator(excelFilePath);
                        }
                        else if (formVariant == "2")
                        {
                            reader = new ExcelReaders.Vat2Reader(excelFilePath);
                            writer = new XmlWriters.Vat2Writer(excelFilePath);
                            validator = new Vat2Validator(excelFilePath);
                        }
                        else
                        {
                            reader = new ExcelReaders.VatReader(excelFilePath);
                            writer = new XmlWriters.VatWriter(excelFilePath);
                            validator = new VatValidator(excelFilePath);
                        }
                        break;
                    case "JPK_WB":
                        reader = new ExcelReaders.WbReader(excelFilePath);
                        writer = new XmlWriters.WbWriter(excelFilePath);
                        validator = new WbValidator(excelFilePath);
                        break;
                    // JPK_FA has classes only for variants "1", "2" and "3". Any other variant
                    // leaves all three null, so the block below is skipped.
                    case "JPK_FA":
                        if (formVariant == "1")
                        {
                            reader = new ExcelReaders.FaReader(excelFilePath);
                            writer = new XmlWriters.FaWriter(excelFilePath);
                            validator = new FaValidator(excelFilePath);
                        }
                        else if (formVariant == "2")
                        {
                            reader = new ExcelReaders.Fa2Reader(excelFilePath);
                            writer = new XmlWriters.Fa2Writer(excelFilePath);
                            validator = new Fa2Validator(excelFilePath);
                        }
                        else if (formVariant == "3")
                        {
                            reader = new ExcelReaders.Fa3Reader(excelFilePath);
                            writer = new XmlWriters.Fa3Writer(excelFilePath);
                            validator = new Fa3Validator(excelFilePath);
                        }
                        break;
                    case "JPK_MAG":
                        reader = new ExcelReaders.MagReader(excelFilePath);
                        writer = new XmlWriters.MagWriter(excelFilePath);
                        validator = new MagValidator(excelFilePath);
                        break;
                    case "JPK_PKPIR":
                        reader = new ExcelReaders.PkpirReader(excelFilePath);
                        writer = new XmlWriters.PkpirWriter(excelFilePath);
                        validator = new PkpirValidator(excelFilePath);
                        break;
                    case "JPK_EWP":
                        reader = new ExcelReaders.EwpReader(excelFilePath);
                        writer = new XmlWriters.EwpWriter(excelFilePath);
                        validator = new EwpValidator(excelFilePath);
                        break;
                    // An unknown structure name leaves everything null. No conversion runs and no
                    // message is shown, but finally still resets the cursor.
                    default:
                        reader = null;
                        writer = null;
                        validator = null;
                        break;

                }
                if (reader != null && writer != null)
                {
                    // Read loads the workbook into the reader's model. If it returns false, no XML
                    // is produced, but the block still reaches the recent-list updates below.
                    bool success = reader.Read();

                    var dialog = new SaveFileDialog();

                    if (success)
                    {
                        // The model is handed from the reader to the writer. ExportToXml writes an
                        // intermediate file at the path returned by GetXmlPath. The validator
                        // checks that file before the user is asked where to save.
                        Model jpk = reader.getModel();
                        writer.setModel(jpk);

                        writer.ExportToXml(validateXml);

                        if (validator.IsValid(writer.GetXmlPath()))
                        {
                            //=== XML ===

                            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
                            {
                                // Generated XML files default to a different Documents subfolder
                                // from the one that holds the workbooks.
                                dialog.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Pliki\");
                            }

                            // FileHelper builds the suggested file name from the target folder and
                            // the structure name.
                            dialog.FileName = FileHelper.GetDefaultXmlName(dialog.InitialDirectory, jpkName);

                            dialog.DefaultExt = ".xml";
                            dialog.Filter = LanguageHelper.getName(Name, "plik_xml");

                            var result = dialog.ShowDialog();

                            string dataTestInfo = null;

                            // Additional tests run only after the user has confirmed a save
                            // location. They run against the reader's data, and their report is
                            // shown after the success message.
                            if (result == true)
                            {
                                if (additionalTest_checkbox.IsChecked == true)
                                {
                                    dataTestInfo = reader.TestData();
                                }
                                writer.SaveXml(dialog.FileName);
                            }
                            else
                            {
                                // A cancel at the save dialog returns without touching the recent
                                // lists. The finally block still disposes the reader and resets
                                // the cursor.
                                return; // Cancel
                            }

                            string msg = LanguageHelper.getName(Name, "msg_poprawnie_wygenerowano");
                            // Demo clients get a different success text. The same Yes/No choice
                            // follows for both.
                            if (AppConfig.Client.IsDemo)
                                msg = LanguageHelper.getName(Name, "msg_poprawnie_wygenerowano_demo");

                            if (MessageBox.Show(msg, LanguageHelper.getName(Name, "msg_otwieranie"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    // Opens the folder that contains the saved file, not the file
                                    // itself. If the shell fails, a message naming the full path
                                    // is shown instead.
                                    System.Diagnostics.Process.Start(Path.GetDirectoryName(dialog.FileName));
                                }
                                catch
                                {
                                    MessageBox.Show(LanguageHelper.getName(Name, "msg_nie_mozna_otworzyc") + dialog.FileName, LanguageHelper.getName(Name, "msg_otwieranie"), MessageBoxButton.OK);
                                }
                            }

                            // A test report is shown only when it is non-empty. A null or ""
                            // report means nothing needs to be shown.
                            if (dataTestInfo != null && dataTestInfo != "")
                            {
                                MessageBox.Show(dataTestInfo, "", MessageBoxButton.OK);
                            }

                        }
                        else
                        {
                            // An XML file that fails validation is not offered for saving. After
                            // the user acknowledges the message, the intermediate file is deleted,
                            // and any deletion error is ignored.
                            if (MessageBox.Show(LanguageHelper.getName("msg_bledy_w_pliku"), LanguageHelper.getName("msg", "blad_danych"), MessageBoxButton.OK) == MessageBoxResult.OK)
                            {
                                try
                                {
                                    System.IO.File.Delete(writer.GetXmlPath());
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // Records the saved XML path and the source workbook for the selected entity,
                    // then rebuilds the menus so both appear at once.
                    new RecentFileList().AddFile(dialog.FileName, nip_comboBox.SelectedItem.ToString(), "jpk");
                    new RecentFileList().AddFile(excelFilePath, nip_comboBox.SelectedItem.ToString(), "xlsx");
                    LoadRecentFiles();
                }
            }
            catch (Exception ex)
            {
                // The cursor is reset before the modal crash report so the report does not show a
                // wait cursor. The return still passes through finally.
                Mouse.OverrideCursor = Cursors.Arrow;
                new CrashReport(LanguageHelper.getName(Name, "msg_blad_generowania"), ex) { Owner = this }.ShowDialog();
                return;
            }
            finally
            {
                // Disposes the local Excel reader on every path through the try, including a
                // cancel and a crash.
                reader?.Dispose();
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Converts a JPK XML file into a workbook. A streaming scan of the Naglowek header gets
        /// the structure name, the system code, the variant and the schema version. The method then
        /// asks for a target workbook and picks an XML reader plus an Excel writer, where the
        /// writer may convert to another VAT form. It copies the data across in batches, saves the
        /// workbook, and records both files.
        /// </summary>
        private void exportToExcel(string jpkFilePath)
        {
            // A missing JPK file is removed from the JPK recent list, not the workbook list.
            if (!File.Exists(jpkFilePath))
            {
                new RecentFileList().RemoveFile(jpkFilePath, nip_comboBox.SelectedItem.ToString(), "jpk");
                LoadRecentFiles();
                MessageBox.Show(LanguageHelper.getName(Name, "msg_brak_pliku"), LanguageHelper.getName(Name, "plik_bledny"));
                return;
            }

            var excelFilePath = "";
            
            //========== Read ==========

            try
            {
                // XmlReader.Create throws for a path that cannot be opened. This is reported as a
                // read failure with a crash report.
                reader = XmlReader.Create(jpkFilePath);
            }
            catch (Exception ex)
            {
                Dispose();
                new CrashReport(LanguageHelper.getName(Name, "msg_blad_odczytu_xml"), ex) { Owner = this }.ShowDialog();
                return;
            }

            //=== node name ===
            var jpkName = "";

            //=== schema version ===
            var version = "";

            //=== Variant ===
            var formVariant = "";

            // Holds the kodSystemowy attribute. It tells V7M and V7K apart inside JPK_VAT, the
            // same job B6 does in a workbook.
            var kodJpk = "";

            // Tracks how far the header scan got. It starts as the no-header message, becomes the
            // no-code message once Naglowek is entered, and then names the code once KodFormularza
            // has been read. The generic catch and the unknown-name branch show whichever message
            // was set last.
            var errorMessage = LanguageHelper.getName(Name, "msg_brak_naglowek");

            try
            {
                // The outer loop skips forward to the first Naglowek start tag. The inner loop
                // reads its children until the end tag, and the break after it stops the outer
                // loop, so the rest of the file is never read here.
                while (reader.Read())
                {
                    reader.MoveToContent();

                    if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        errorMessage = LanguageHelper.getName(Name, "msg_brak_kod");

                        while (reader.Read())
                        {
                            //exit while loop at </Naglowek>
                            if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                break;
                            }

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "KodFormularza":
                                        // Both attributes are read before ReadString, because
                                        // ReadString moves the reader past the element's text
                                        // content.
                                        version = reader.GetAttribute("wersjaSchemy");
                                        kodJpk = reader.GetAttribute("kodSystemowy");
                                        jpkName = reader.ReadString();
                                        errorMessage = LanguageHelper.getName(Name, "msg_niepoprawny_kod") + jpkName;
                                        break;
                                    case "WariantFormularza":
                                        formVariant = reader.ReadString();
                                        break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML gets a crash report with the parser's exception. Any other failure
                // shows the progress message described above.
                Dispose();
                new CrashReport(LanguageHelper.getName(Name, "plik_bledny_jpk"), ex) { Owner = this }.ShowDialog();
                return;
            }
            catch
            {
                Dispose();
                MessageBox.Show(errorMessage, LanguageHelper.getName(Name, "plik_bledny_jpk"));
                return;
            }
            finally
            { 
                // The header reader is closed on every path out of the scan, so the file is free
                // before the specific JPK reader opens it again.
                reader.Close();
            }

            // Unsupported combinations stop here, before the save dialog appears.
            if (!Helper.checkIfSchemaIsValid(jpkName, formVariant, version))
            {
                Dispose();
                MessageBox.Show(LanguageHelper.getName(Name, "msg_nieobslugiwany_1") + jpkName + LanguageHelper.getName(Name, "msg_nieobslugiwany_2") + version, LanguageHelper.getName(Name, "msg_bledny_plik"));
                return;
            }

            //=== setup filename ===
            var dialog = new SaveFileDialog();
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
            {
                dialog.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\");
            }
            // The suggested workbook name comes from FileHelper. OverwritePrompt is off, so
            // picking an existing file raises no confirmation.
            dialog.FileName = FileHelper.GetDefaultExcelName(dialog.InitialDirectory, jpkName);
            dialog.OverwritePrompt = false;
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = LanguageHelper.getName(Name, "plik_skoroszyt");

            var result = dialog.ShowDialog();
            if (result == true)
            {
                excelFilePath = dialog.FileName;
            }
            else
            {
                return; // Cancel
            }

            //=== setup worksheet ===
            bool success = true;
            ExcelWriters.Writer writer = null;
            XmlReaders.Reader jpkReader = null;

                try
                {   
                    #region setup reader and writer
                    bool errors = false;
                    // Each writer is built on a fresh temporary file name. The chosen path is used
                    // only at the end, by SaveFileAs.
                    string tempPath = Path.GetTempFileName();
                    switch (jpkName)
                    {
                        case "JPK_KR":
                            writer = new ExcelWriters.KrWriter(tempPath);
                            jpkReader = new XmlReaders.KrReader(jpkFilePath, true);
                            break;
                        case "JPK_VAT":
                            #region
                            // Within JPK_VAT the reader always matches the source form, and only
                            // the writer may convert. The checkboxes count only when ShowExcel is
                            // true. For variant 3, V7K is checked before V7M. For example, variant
                            // 3 with the V7M box ticked gives V7MFromVat3Writer together with
                            // Vat3Reader.
                            if (kodJpk == "JPK_V7M (1)")
                            {
                                if (convert_to_jpk_vat_3_checkbox.IsChecked == true && AppConfig.Client.ShowExcel)
                                {
                                    writer = new ExcelWriters.Vat3FromV7MWriter(tempPath);
                                }
                                else
                                {
                                    writer = new ExcelWriters.V7MWriter(tempPath);
                                }
                                jpkReader = new XmlReaders.V7MReader(jpkFilePath, true);
                            }
                            else if (kodJpk == "JPK_V7K (1)")
                            {
                                if (convert_to_jpk_vat_3_checkbox.IsChecked == true && AppConfig.Client.ShowExcel)
                                {
                                    writer = new ExcelWriters.Vat3FromV7KWriter(tempPath);
                                }
                                else
                                {
                                    writer = new ExcelWriters.V7KWriter(tempPath);
                                }
                                jpkReader = new XmlReaders.V7KReader(jpkFilePath, true);
                            }
                            else if (formVariant == "3")
                            {
                                if (convert_to_jpk_v7k_checkbox.IsChecked == true && AppConfig.Client.ShowExcel)
                                {
                                    writer = new ExcelWriters.V7KFromVat3Writer(tempPath);
                                }
                                else if (convert_to_jpk_v7m_checkbox.IsChecked == true && AppConfig.Client.ShowExcel)
                                {
                                    writer = new ExcelWriters.V7MFromVat3Writer(tempPath);
                                }
                                else
                                {
                                    writer = new ExcelWriters.Vat3Writer(tempPath);
                                }
                                jpkReader = new XmlReaders.Vat3Reader(jpkFilePath, true);
                            }
                            else if (formVariant == "2")
                            {
                                if (convert_to_jpk_vat_3_checkbox.IsChecked == true && AppConfig.Client.ShowExcel)
                                {
                                    writer = new ExcelWriters.Vat3From2Writer(tempPath);
                                }
                                else
                                {
                                    writer = new ExcelWriters.Vat2Writer(tempPath);
                                }
                                jpkReader = new XmlReaders.Vat2Reader(jpkFilePath, true);
                            }
                            else
                            {
                                writer = new ExcelWriters.VatWriter(tempPath);
                                jpkReader = new XmlReaders.VatReader(jpkFilePath, true);
                            }
                            break;
                            #endregion
                        // Debug structure names use the debug reader and writer pairs. They are
                        // chosen by variant 2, variant 3, or otherwise the basic VAT form.
                        case "JPK_VAT_DEBUG":
                            #region
                            if (formVariant == "2")
                            {
                                writer = new ExcelDebugWriters.Vat2Writer(tempPath);
                                jpkReader = new XmlDebugReaders.Vat2Reader(jpkFilePath, true);
                            }
                            else if (formVariant == "3")
                            {
                                writer = new ExcelDebugWriters.Vat3Writer(tempPath);
                                jpkReader = new XmlDebugReaders.Vat3Reader(jpkFilePath, true);
                            }
                            else
                            {
                                writer = new ExcelDebugWriters.VatWriter(tempPath);
                                jpkReader = new XmlDebugReaders.VatReader(jpkFilePath, true);
                            }
                            break;
                            #endregion
                        case "JPK_WB":
                            writer = new ExcelWriters.WbWriter(tempPath);
                            jpkReader = new XmlReaders.WbReader(jpkFilePath, true);
                            break;
                        // For JPK_FA, variants 2 and 3 have their own pairs. Every other variant,
                        // including "1", uses the basic FA classes.
                        case "JPK_FA":
                            #region
                            if (formVariant == "2")
                            {
                                writer = new ExcelWriters.Fa2Writer(tempPath);
                                jpkReader = new XmlReaders.Fa2Reader(jpkFilePath, true);
                            }
                            else if (formVariant == "3")
                            {
                                writer = new ExcelWriters.Fa3Writer(tempPath);
                                jpkReader = new XmlReaders.Fa3Reader(jpkFilePath, true);
                            }
                            else
                            {
                                writer = new ExcelWriters.FaWriter(tempPath);
                                jpkReader = new XmlReaders.FaReader(jpkFilePath, true);
                            }
                            break;
                            #endregion
                        case "JPK_FA_DEBUG":
                            writer = new ExcelDebugWriters.FaWriter(tempPath);
                            jpkReader = new XmlDebugReaders.FaReader(jpkFilePath, true);
                            break;
                        case "JPK_MAG":
                            writer = new ExcelWriters.MagWriter(tempPath);
                            jpkReader = new XmlReaders.MagReader(jpkFilePath, true);
                            break;
                        case "JPK_EWP":
                            writer = new ExcelWriters.EwpWriter(tempPath);
                            jpkReader = new XmlReaders.EwpReader(jpkFilePath, true);
                            break;
                        case "JPK_PKPIR":
                            writer = new ExcelWriters.PkpirWriter(tempPath);
                            jpkReader = new XmlReaders.PkpirReader(jpkFilePath, true);
                            break;
                        // An unknown structure name shows the last progress message, which by now
                        // names the code read from the header. The file is still recorded in the
                        // recent lists below.
                        default:
                            success = false;
                            MessageBox.Show(errorMessage);
                            break;
                    }
                    #endregion

                    if (success)
                    {
                        //=== Load XML data ===
                        #region
                        while (!errors)
                        {
                            if (jpkReader != null)
                            {
                                using (Model jpk = jpkReader.Read(AppConfig.BufferSize))
                                {
                                    writer.Write(jpk);
                                    errors = jpk.LoadFinished;
                                }
                                GC.Collect();
                            }
                        }
                        #endregion

                        string dataTestInfo = null;
                        // Additional tests run against the writer's data before the workbook is
                        // saved. Their report is shown after the open prompt.
                        if (additionalTest_checkbox.IsChecked == true)
                        {
                            dataTestInfo = writer.TestData();
                        }
                        //=== Save workbook ===
                        writer.SaveFileAs(excelFilePath);

                        string msg = LanguageHelper.getName(Name, "msg_otworz_excel");
                        if (AppConfig.Client.IsDemo)
                            msg = LanguageHelper.getName(Name, "msg_otworz_excel_demo");

                        // Yes opens the saved workbook in the associated program. No leaves it
                        // closed, and the workbook is recorded either way.
                        if (MessageBox.Show(msg, LanguageHelper.getName(Name, "msg_otwieranie"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            System.Diagnostics.Process.Start(excelFilePath);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }

                        if (dataTestInfo != null && dataTestInfo != "")
                        {
                            MessageBox.Show(dataTestInfo, "", MessageBoxButton.OK);
                        }
                    }
                    // Records the new workbook and the source JPK file for the selected entity,
                    // then rebuilds the menus.
                    new RecentFileList().AddFile(excelFilePath, nip_comboBox.SelectedItem.ToString(), "xlsx");
                    new RecentFileList().AddFile(jpkFilePath, nip_comboBox.SelectedItem.ToString(), "jpk");
                    LoadRecentFiles();
                }
                catch (NipException)
                {
                    // A NipException gets a dedicated message instead of a crash report. The
                    // finally block still disposes the writer and reader.
                    MessageBox.Show(LanguageHelper.getName("msg_brak_nip_w_licencji"), LanguageHelper.getName("excel_helper_blad"), MessageBoxButton.OK);
                    return;
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    new CrashReport(LanguageHelper.getName(Name, "msg_blad_generowania"), ex) { Owner = this }.ShowDialog();
                    return;
                }
                finally
                {
                    // Disposes the writer and reader on every path through the try. A cancel at
                    // the save dialog returns before either is created.
                    writer?.Dispose();
                    jpkReader?.Dispose();
                }
        }
        /// <summary>
        /// The recent lists are kept per entity, so changing the selection rebuilds all three
        /// menus.
        /// </summary>
        private void nip_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadRecentFiles();
        }
        /// <summary>
        /// Opens the help page in the default browser. Any failure is swallowed.
        /// </summary>
        private void helpLink_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.creator-help.example/pomoc");
            }
            catch { }
        }
        /// <summary>
        /// Stores English, saves the setting, and reapplies SetLanguage. That also rebuilds the
        /// template menu, the title, the culture and the banner, and clears the VAT-3 conversion
        /// box.
        /// </summary>
        private void engLang_button_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Language = "eng";
            Properties.Settings.Default.Save();
            SetLanguage();
        }
        /// <summary>
        /// Stores Polish and reapplies all language-dependent state, just as the English button
        /// does.
        /// </summary>
        private void plLang_button_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Language = "pl";
            Properties.Settings.Default.Save();
            SetLanguage();
        }
        /// <summary>
        /// Closing the main window shuts down the whole application, so no other window can keep it
        /// running.
        /// </summary>
        private void main_window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }
        private void additionalTest_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // The saved state is read back into the checkbox by the constructor on the next start.
            Properties.Settings.Default.AdditionalTests = additionalTest_checkbox.IsChecked == true;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// A file counts as locked if it cannot be opened for exclusive read access. Any
        /// IOException, including a missing file, yields true. Other exceptions, such as denied
        /// access, propagate.
        /// </summary>
        protected bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None makes the open fail with an IOException while any other process
                // holds the file. The stream is closed at once, so the check itself leaves no lock
                // behind.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }
        /// <summary>
        /// Makes the three conversion checkboxes act like radio buttons that can all be off.
        /// Checking one clears the others, and unchecking one leaves the others as they are. For
        /// example, with VAT-3 checked, a click on V7M leaves only V7M checked.
        /// </summary>
        private void convert_checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
            {
                convert_to_jpk_vat_3_checkbox.IsChecked = false;
                convert_to_jpk_v7m_checkbox.IsChecked = false;
                convert_to_jpk_v7k_checkbox.IsChecked = false;
                ((CheckBox)sender).IsChecked = true;
            }
        }
    }
}
