/*
 * Edits the entity record for one NIP. The constructor loads a PodmiotModel from
 * PodmiotList.GetData and makes it the DataContext, so the bound controls read and write that
 * object directly. Save passes the same instance to a new PodmiotList through SaveData and closes
 * the window, while cancel only closes it. The country and currency combo boxes list codes taken
 * from AppDictionaries.
 */
using System.Windows;
using System.Windows.Controls;

using JPK.Helpers;
using JPK.Models;

namespace JPK.App.Creator
{
    /// <summary>
    /// Interaction logic for Podmiot.xaml
    /// </summary>
    public partial class PodmiotWindow : Window
    {
        /// <summary>
        /// The record being edited, set in the constructor; internal, so other classes in the
        /// assembly can read it.
        /// </summary>
        internal PodmiotModel model;

        private void PrepareDemo()
        {
            // Demo mode only marks the title, and the full version changes nothing.
            Title += " (Demo)";

            
        }

        private void PrepareFullVersion()
        {

        }

        private void SetLanguage()
        {
            LanguageHelper.set(this.Name, this.zapisz_button);
            LanguageHelper.set(this.Name, this.anuluj_button);
            LanguageHelper.set(this.Name, this.nazwa_Label);
            LanguageHelper.set(this.Name, this.nip_Label);
            LanguageHelper.set(this.Name, this.regon_Label);
            LanguageHelper.set(this.Name, this.ulica_Label);
            LanguageHelper.set(this.Name, this.nr_domu_Label);
            LanguageHelper.set(this.Name, this.nr_lokalu_Label);
            LanguageHelper.set(this.Name, this.miejscowosc_Label);
            LanguageHelper.set(this.Name, this.kod_pocztowy_Label);
            LanguageHelper.set(this.Name, this.poczta_Label);
            LanguageHelper.set(this.Name, this.gmina_Label);
            LanguageHelper.set(this.Name, this.powiat_Label);
            LanguageHelper.set(this.Name, this.wojewodztwo_Label);
            LanguageHelper.set(this.Name, this.kod_kraju_Label);
            LanguageHelper.set(this.Name, this.kod_waluty_Label);
            LanguageHelper.set(this.Name, this.kod_urzedu_Label);
            LanguageHelper.set(this.Name, this.nazwa_systemu_Label);
            LanguageHelper.set(this.Name, this.email_Label);
        }

        public PodmiotWindow(string nip)
        {
            InitializeComponent();
            SetLanguage();

           
            this.Title = this.Title + " " + AppConfig.version;
            
            if (AppConfig.Client.IsDemo) PrepareDemo();
            else PrepareFullVersion();

            // Shows the NIP the window was opened with, independent of what the loaded model
            // contains.
            nip_textBox.Text = nip;

            kodKraju_comboBox.ItemsSource = AppDictionaries.CountriesCodes;
            kodWaluty_comboBox.ItemsSource = AppDictionaries.CurencyCodes;

            PodmiotList podmiotList = new PodmiotList();
            // The loaded model becomes the DataContext, and this same instance is what
            // zapisz_button_Click saves, so edits made through bindings reach SaveData.
            this.model = podmiotList.GetData(nip);
            this.DataContext = this.model;
        }

        private void zapisz_button_Click(object sender, RoutedEventArgs e)
        {
            PodmiotList podmiotList = new PodmiotList();

            // A fresh PodmiotList is used for saving; the only thing it shares with the loading
            // step is the model object.
            podmiotList.SaveData(this.model);

            this.Close();
        }

        private void anuluj_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
