/*
 * Lets the user pick a template type, a folder and a file name, then creates a new .xlsx workbook
 * for the NIP given to the constructor and adds it to the recent-file list. The constructor builds
 * the template list from JpkProp.Values minus JpkProp.ExcludedList, binds it to the list box and
 * proposes a default folder under the user's documents folder. Choosing a template fills in a
 * suggested name only while the name box is empty, while the browse button overwrites both folder
 * and name. The OK handler checks its inputs in a fixed order, may create the folder or ask before
 * overwriting, and only then calls TemplateCreator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.IO;

using JPK.Templates;
using JPK.Helpers;
namespace JPK.App.Creator
{
    /// <summary>
    /// Logika interakcji dla klasy NewTemplateWindow.xaml
    /// </summary>
    public partial class NewTemplateWindow : Window
    {
        /// <summary>
        /// Templates shown in listBox; PrepareDemo and PrepareFullVersion each replace it with a
        /// new list.
        /// </summary>
        List<JpkProperties> templateList;
        /// <summary>
        /// NIP supplied by the caller, passed on to TemplateCreator and RecentFileList when the
        /// file is created.
        /// </summary>
        string currentNip;

        public NewTemplateWindow(string nip)
        {
            InitializeComponent();

            this.templateList = new List<JpkProperties>();
            this.currentNip = nip;

            this.Title += " " + AppConfig.version;
            SetLanguage();

            //Create templates list
            if (AppConfig.Client.IsDemo) PrepareDemo();
            else PrepareFullVersion();

         
            //Setting default path to save file
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
                path_textBox.Text = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\");

            // Bound last because the Prepare methods assign a new list instance, and the list box
            // only shows the instance it is given here.
            listBox.ItemsSource = templateList;
        }

        private void SetLanguage()
        {
            LanguageHelper.set(this.Name, this.typPliku_Label);
            LanguageHelper.set(this.Name, this.nazwaPliku_Label);
            LanguageHelper.set(this.Name, this.lokalizacja_Label);
            LanguageHelper.set(this.Name, this.path_button);
            LanguageHelper.set(this.Name, this.ok_button);
            LanguageHelper.set(this.Name, this.cancel_button);
            LanguageHelper.set(this.Name, this.nowySzablon_checkBox);
        }
        private void PrepareDemo()
        {

            // Appended after the version suffix the constructor already added to the title.
            this.Title += " (Demo)";

            this.templateList = new List<JpkProperties>();

            // Adds each JpkProperties whose JpkType key is not in ExcludedList, following the
            // dictionary's enumeration order.
            foreach (KeyValuePair<JpkType, JpkProperties> keyValue in JpkProp.Values)
            {
                if (!JpkProp.ExcludedList.Contains(keyValue.Key))
                {
                    this.templateList.Add(keyValue.Value);
                }
            }

        }

        private void PrepareFullVersion()
        {

            this.templateList = new List<JpkProperties>();

            foreach (KeyValuePair<JpkType, JpkProperties> keyValue in JpkProp.Values)
            {
                if (!JpkProp.ExcludedList.Contains(keyValue.Key))
                {
                    this.templateList.Add(keyValue.Value);
                }
            }

        }



        /// <summary>
        /// Changing text inside fileName_textBox
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Suggests a name only when a template is selected, a folder is set and the name box
            // is empty, so a name that was typed or picked by browsing is kept; only the base name
            // is used because OK appends .xlsx itself.
            if (listBox.SelectedItem is JpkProperties && path_textBox.Text != "" && fileName_textBox.Text == "")
            {
                //Writing suggested File name
                fileName_textBox.Text = Path.GetFileNameWithoutExtension(FileHelper.GetDefaultExcelName(path_textBox.Text, (listBox.SelectedItem as JpkProperties).DefaultFileName));
            }

        }

        /// <summary>
        /// Acion for opening file browser and setting full path to path_textBox
        /// </summary>
        private void path_button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != null)
                dlg.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\");


            // The dialog result is not checked; on cancel FileName stays empty and the check below
            // leaves both boxes unchanged.
            dlg.ShowDialog();

            if (dlg.FileName != null && dlg.FileName != "")
            {
                // Splits the chosen path, e.g. C:\Data\report.xlsx gives folder C:\Data and name
                // report.
                path_textBox.Text = Path.GetDirectoryName(dlg.FileName);
                fileName_textBox.Text = Path.GetFileNameWithoutExtension(dlg.FileName);
            }

        }

        /// <summary>
        /// You can add template to file, or replaced file and adding template.
        /// </summary>
        private void ok_button_Click(object sender, RoutedEventArgs e)
        {
            //Validation
            if (path_textBox.Text == "")
            {
                // Checks run in order: folder, then name, then template type; the first one that
                // fails shows its message and stops the handler.
                MessageBox.Show(LanguageHelper.getName(this.Name, "msg_lok_pliku"), "", MessageBoxButton.OK);
                return;
            }

            if (fileName_textBox.Text == "")
            {
                MessageBox.Show(LanguageHelper.getName(this.Name, "msg_nazwa_pliku"), "", MessageBoxButton.OK);
                return;
            }

            if (!(listBox.SelectedItem is JpkProperties))
            {
                MessageBox.Show(LanguageHelper.getName(this.Name, "msg_typ_pliku"), "", MessageBoxButton.OK);
                return;
            }

            // Joins folder and name and strips the drive root, e.g. C:\Data\a becomes Data\a, so
            // the colon after the drive letter does not trip the character check below.
            string tempPath = path_textBox.Text + "\\" + fileName_textBox.Text;
            string tempRoot = Path.GetPathRoot(tempPath);
            if (!string.IsNullOrEmpty(tempRoot))
                tempPath = tempPath.Replace(tempRoot, "");


            // Rejects invalid path characters, plus wildcards, quotes, angle brackets, pipe and
            // colon anywhere in the rest of the path.
            if (tempPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || tempPath.IndexOfAny(new char[] { '*', '?', '"', '<', '>', '|', ':' }) >= 0)
            {
                MessageBox.Show(LanguageHelper.getName(this.Name, "msg_folder_plik_bledny"), "", MessageBoxButton.OK);
                return;
            }
           
            // The name alone must also be a valid file name, which additionally refuses path
            // separators inside it.
            if (fileName_textBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show(LanguageHelper.getName(this.Name, "msg_folder_plik_bledny"), "", MessageBoxButton.OK);
                return;
            }

            // Read before anything is created; if the folder is missing the user is asked to
            // create it, and answering No cancels the whole action.
            bool isPathExist = Directory.Exists(path_textBox.Text);

            // Drops any extension typed by the user and forces .xlsx, e.g. report.xls becomes
            // report.xlsx; the box is updated so the overwrite prompt names the final file.
            string excelPath = Path.GetFileNameWithoutExtension(path_textBox.Text + "\\" + fileName_textBox.Text) + @".xlsx";
            fileName_textBox.Text = excelPath;
            excelPath = path_textBox.Text + "\\" + excelPath;

            //Path is incorrect. Creating new path?
            if (!isPathExist)
                if (MessageBox.Show(LanguageHelper.getName(this.Name, "msg_folder_bledny_1") + path_textBox.Text + LanguageHelper.getName(this.Name, "msg_folder_bledny_2"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) 
                    Directory.CreateDirectory(path_textBox.Text);   // true
                else
                    return;                                         // false


            // Answering No to the overwrite prompt cancels, while Yes continues and the creator
            // writes to the existing path.
            if (File.Exists(excelPath))
                if (MessageBox.Show(LanguageHelper.getName(this.Name, "msg_plik_istnieje_1") + fileName_textBox.Text + LanguageHelper.getName(this.Name, "msg_plik_istnieje_2"), "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                

            TemplateCreator creator = new TemplateCreator();

            // A checkbox in the null (indeterminate) state counts as checked, so isNew is false
            // only when the box is explicitly unchecked.
            bool isNew = (nowySzablon_checkBox.IsChecked == null) ? true : (nowySzablon_checkBox.IsChecked == true) ? true : false;

            creator.CreateNewFile(currentNip, (listBox.SelectedItem as JpkProperties).Type, excelPath, isNew);

            // Reached only after CreateNewFile returns; if it throws, the file is not recorded and
            // the window stays open.
            RecentFileList list = new RecentFileList();
            list.AddFile(excelPath, currentNip, "xlsx");
            Close();
        }

        /// <summary>
        /// Close form.
        /// </summary>
        private void cancel_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
