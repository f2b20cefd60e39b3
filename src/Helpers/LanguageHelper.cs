/*
 * Supplies the interface's visible text in Polish or English from two static tables that map keys
 * to strings. getName picks the table from the saved Language setting on each call. The set
 * overloads build a key from a window prefix and a control's Name, then write the text they get
 * into that control's caption property. A key is a window prefix, an underscore and an element
 * name. Any key a caller asks for must exist in the table in use, because a missing key is raised
 * as an exception rather than shown as a blank caption.
 */
using JPK.App.Creator;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace JPK.Helpers
{
    public class LanguageHelper
    {
        /// <summary>
        /// Polish table, used for every Language setting value except exactly "eng". Keys follow
        /// the pattern prefix_element: set("main_window", button) on a button named
        /// "ustawienia_button" looks up "main_window_ustawienia_button" and gets "Ustawienia". Some
        /// values are fragments that start or end with a space, bracket or parenthesis so data can
        /// go between them: "walidacja_pole" + "NIP" + "walidacja_wymagane" gives "Pole [NIP] jest
        /// wymagane." plus a newline. The collection initializer calls Add, so a repeated key would
        /// throw while this static field is initialized, and LanguageHelper would be unusable from
        /// its first access.
        /// </summary>
        private static Dictionary<string, string> pl = new Dictionary<string, string>
        {
            #region Common
            { "wb", "Wyciąg bankowy"},
            { "kr", "Księgi rachunkowe"},
            { "fa", "Faktury VAT"},
            { "vat", "Ewidencja zakupu i sprzedaży"},
            { "v7m", "Ewidencja podatku oraz Deklaracja VAT-7"},
            { "v7k", "Ewidencja podatku oraz Deklaracja VAT-7K"},
            { "mag", "Magazyn"},
            { "ewp", "Ewidencja przychodów"},
            { "pkpir", "Księga przychodów i rozchodów"},
            #endregion
            #region Ustawienia
            #region Common
            { "ustawienia_zapisz_button", "Zapisz"},
            { "ustawienia_anuluj_button", "Anuluj"},
            { "ustawienia_jezyk_label", "Jezyk"},
            #endregion
            #endregion

            #region Main_window
            #region Common
            { "main_window_msg_licencja_wygasla", "Twoja licencja wygasła."},
            { "main_window_msg_kup_nowa", "Kup nową licencję"},
            { "main_window_msg_licencja_wazna_przez", "Twoja licencja jest ważna jeszcze przez "},
            { "main_window_msg_dzien", " dzień."},
            { "main_window_msg_dni", " dni."},
            { "main_window_msg_brak_aplikacji_tresc", "Do działania programu wymagany jest Excel 2007 lub nowszy. Aplikacja zostanie zamknięta."},
            { "main_window_msg_brak_aplikacji_nag", "Brak aplikacji Excel "},
            { "main_window_msg_blad_uruchomienia", "Błąd uruchomienia programu."},
            { "main_window_msg_bledny_plik", "Błędny plik .xlsx (Excel)"},
            { "main_window_plik_skoroszyt", "Skoroszyt programu Excel (*.xlsx)|*.xlsx"},
            { "main_window_plik_xml", "Pliki XML|*.xml|Wszystkie pliki (*.*)|*.*"},
            #endregion
            #region Open/save file
            { "main_window_msg_brak_pliku", "Plik nie istnieje."},
            { "main_window_msg_wersja_demo_1", "Wersja demonstracyjna działa tylko dla wyciągów bankowych."},
            { "main_window_msg_wersja_demo_2", "Dane otwieranego pliku: kod formularza: "},
            { "main_window_msg_wersja_demo_3", ", wersja schemy: "},
            { "main_window_msg_plik_nie_obslugiwany", "Nieobsługiwany plik JPK"},
            { "main_window_msg_nieobslugiwany_1", "Nieobsługiwana wersja schematu. Kod formularza: "},
            { "main_window_msg_nieobslugiwany_2", ", wersja schemy: "},
            { "main_window_msg_poprawnie_wygenerowano", "Poprawnie wygenerowano plik JPK. Czy chcesz otworzyć lokalizację?"},
            { "main_window_msg_poprawnie_wygenerowano_demo", "Uwaga! Wygenerowany plik może nie zawierać wszystkich wprowadzonych danych. Wersja demo służy jedynie do zapoznania się z programem oraz zapisuje tylko pierwsze dwa rekordy z danej sekcji JPK. Czy chcesz otworzyć lokalizację?"},
            { "main_window_msg_otwieranie", "Otwieranie pliku"},
            { "main_window_msg_nie_mozna_otworzyc", "Nie można otworzyć lokalizacji: "},
            { "main_window_msg_blad_generowania", "Błąd generowania pliku."},
            { "main_window_msg_blad_odczytu_xml", "Błąd odczytu pliku jpk."},
            { "main_window_msg_brak_naglowek", "Brak zdefiniowanego elementu: Naglowek"},
            { "main_window_msg_brak_kod", "Brak zdefiniowanego elementu: KodFormularza"},
            { "main_window_msg_niepoprawny_kod", "Niepoprawna wartosc elementu <KodFormularza>: "},
            { "main_window_plik_bledny_jpk", "Błędny plik JPK."},
            { "main_window_plik_bledny", "Błędny plik .xlsx (Excel)"},
            { "main_window_msg_otworz_excel", "Czy chcesz otworzyć zapisany plik .xlsx (Excel)?"},
            { "main_window_msg_otworz_excel_demo", "Uwaga! Wygenerowany plik może nie zawierać wszystkich wprowadzonych danych. Wersja demo służy jedynie do zapoznania się z programem oraz zapisuje tylko pierwsze pięć rekordów z danej sekcji JPK. Czy chcesz otworzyć zapisany plik .xlsx (Excel)?"},
            #endregion
            #region Window
            { "main_window_ustawienia_button", "Ustawienia"},
            { "main_window_doNotValidateCheckBox", "Nie waliduj XML"},
            { "main_window_newTemplate_SplitButton", "Nowy Szablon"},
            { "main_window_openFile_SplitButton", "Otwórz"},
            { "main_window_excelToJpk_SplitButton", "Excel do JPK"},
            { "main_window_jpkToExcel_SplitButton", "JPK do Excel"},
            { "main_window_przygotuj_groupBox", "Przygotuj JPK"},
            { "main_window_przetworz_groupBox", "Przetwórz"},
            { "main_window_podmiotEdit_button", "Edytuj dane firmy"},
            { "main_window_pomoc_link", "Pomoc"},
            { "main_window_culture", "pl-PL"},
            { "main_window_licencja_dla", "Licencja dla:"},
            { "main_window_additionalTest_checkbox", "Sprawdź duplikaty numerów faktur"},
            { "main_window_convert_to_jpk_vat_3_checkbox", "Konwertuj do JPK VAT (wersja 3)"},
            { "main_window_convert_to_jpk_v7m_checkbox", "Konwertuj do JPK V7M"},
            { "main_window_convert_to_jpk_v7k_checkbox", "Konwertuj do JPK V7K"},
            { "main_window_nip_label", "NIP:"},
            { "main_window_export_Button", "Zapisz jako Excel"},
            { "main_window_jpkFileOpen_Button", "Wybierz"},
            { "main_window_jpkFilePath_Label", "Plik JPK"},
            #endregion
            #region Convert
            { "main_window_msg_blad_odczytu_jpk", "Problem z odczytem pliku JPK ze wskazanej lokalizacji. Sprawdź czy plik istnieje oraz czy masz do niego dostęp."},
            { "main_window_msg_blad_odczytu_excel", "Problem z odczytem pliku .xlsx (Excel) ze wskazanej lokalizacji. Sprawdź czy plik istnieje, czy masz do niego dostęp oraz czy nie jest otwarty w innym oknie."},
            { "main_window_kup_pelna_wersje", "Kup pełną wersję programu na "},
            #endregion
            #endregion
            #region Podmiot
            #region Common
            { "podmiot_nazwa_Label", "Pełna nazwa"},
            { "podmiot_nip_Label", "NIP"},
            { "podmiot_email_Label", "Email"},
            { "podmiot_regon_Label", "REGON"},
            { "podmiot_ulica_Label", "Ulica"},
            { "podmiot_nr_domu_Label", "Nr domu"},
            { "podmiot_nr_lokalu_Label", "Nr lokalu"},
            { "podmiot_miejscowosc_Label", "Miejscowość"},
            { "podmiot_kod_pocztowy_Label", "Kod pocztowy"},
            { "podmiot_poczta_Label", "Poczta"},
            { "podmiot_gmina_Label", "Gmina"},
            { "podmiot_powiat_Label", "Powiat"},
            { "podmiot_wojewodztwo_Label", "Województwo"},
            { "podmiot_kod_kraju_Label", "Kod kraju"},
            { "podmiot_kod_waluty_Label", "Domyślny kod waluty"},
            { "podmiot_kod_urzedu_Label", "Kod urzędu"},
            { "podmiot_nazwa_systemu_Label", "Nazwa systemu"},
            { "podmiot_zapisz_button", "Zapisz"},
            { "podmiot_anuluj_button", "Anuluj"},
            #endregion
            #endregion
            #region CrashHandler
            { "crash_report_ukryj", "Ukryj szczegóły raportu."},
            { "crash_report_szczegoly", "Aby sprawdzić, co jest zawarte w raporcie, kliknij tutaj."},
            { "crash_report_info_label", "Aby pomóc nam rozwiązać ten problem, prosimy o wysłanie zgłoszenie awarii do nas przez kliknięcie przycisku Wyślij raport. Raport wysłany jest w sposób poufny i anonimowy."},
            { "crash_report_wyslij_button", "Wyślij"},
            { "crash_report_anuluj_button", "Anuluj"},
            #endregion
            #region Nowy szablon
            #region Common
            { "nowy_szablon_typPliku_Label", "Typ pliku JPK:"},
            { "nowy_szablon_nazwaPliku_Label", "Nazwa pliku:"},
            { "nowy_szablon_lokalizacja_Label", "Lokalizacja:"},
            { "nowy_szablon_path_button", "Przeglądaj"},
            { "nowy_szablon_ok_button", "OK"},
            { "nowy_szablon_cancel_button", "Anuluj"},
            { "nowy_szablon_nowySzablon_checkBox", "Otwórz utworzony szablon"},
            #endregion
            #region Messages
            { "nowy_szablon_msg_lok_pliku", "Podaj lokalizację zapisu pliku"},
            { "nowy_szablon_msg_nazwa_pliku", "Podaj nazwę pliku"},
            { "nowy_szablon_msg_typ_pliku", "Wybierz typ pliku JPK"},
            { "nowy_szablon_msg_folder_plik_bledny", "Podany folder albo nazwa pliku jest niepoprawna."},
            { "nowy_szablon_msg_folder_bledny_1", "Podany folder ("},
            { "nowy_szablon_msg_folder_bledny_2", ") nie istnieje. Czy chcesz utowrzyć nowy folder?"},
            { "nowy_szablon_msg_plik_istnieje_1", "Podany plik ("},
            { "nowy_szablon_msg_plik_istnieje_2", ") już istnieje. Czy chcesz go nadpisać?"},
            #endregion
            #endregion
            #region Messages
            { "walidacja_pole", "Pole ["},
            { "walidacja_wymagane", "] jest wymagane.\n"},
            { "walidacja_bledna_data", "] - błędny format daty.\n"},
            { "walidacja_bledna_liczba", "] - błędny format liczby.\n"},
            { "walidacja_vat_duplikat_sprzedaz", "W zakładce Sprzedaż występują zduplikowane numery faktur. Sprawdź czy faktury o podanych numerach, zostały wprowadzone poprawnie:"},
            { "walidacja_vat_duplikat_zakup", "W zakładce Zakup występują zduplikowane numery faktur. Sprawdź czy faktury o podanych numerach, zostały wprowadzone poprawnie:"},
            { "walidacja_vat_duplikat_zakup_2", " Nip wystawcy: "},
            { "msg_blad_walidacji_xml", "Wystąpił błąd w trakcie walidowania XML. Walidacja nie została przeprowadzona."},
            { "msg_jpk_niezgodny_ze_struktura", "Plik JPK nie jest zgodny ze strukturą. Aby wygenerować plik JPK musisz poprawić dane.\n\n"},
            { "msg_list_bledow", "Lista błędów:\n"},
            { "msg_lista_ostrzezen", "Lista ostrzeżeń:\n"},
            { "msg_blad_danych", "Błąd danych."},
            { "msg_blad_uruchomienia_excel", "Błąd uruchomienia excela"},
            { "msg_bledy_w_pliku", "W pliku .xlsx (Excel) są błędy. Aby wygenerować plik JPK musisz je poprawić. \n"},
            { "msg_blad_zapisu_xls", "Błąd zapisu pliku .xlsx (Excel)."},
            { "msg_blad", "Błąd"},
            { "msg_wymagany_wpis", "Wymagany jest przynajmniej jeden wpis w arkuszu: "},
            { "msg_brak_nip_w_licencji", "Użyty NIP w pliku nie został objęty licencją.\n"},
            { "msg_bledna_struktura_jpk", "Błędna struktura pliku JPK."},
            { "msg_brak_dostepu", "Brak dostępu do"},
            { "msg_hresult", "Wyjątek od HRESULT: 0x800A03EC"},
            { "msg_plik_xls", "Skoroszyt programu Excel (*.xlsx)|*.xlsx"},
            { "msg_more_errors", "W pliku występuje więcej błędów, aby je zobaczyć popraw powyższe."},
            { "msg_brak_walidacja", "Używasz szablonu utworzonego w poprzedniej wersji programu. " + "\n" +
                                      "Nowy szablon zawiera dodatkowy arkusz 'Walidacja' z rozszerzonymi funkcjami walidacji." + "\n" + "\n"
                                      + "JPK zostanie przygotowany prawidłowo, ale jesli chcesz mieć dostęp do arkusza walidacji, użyj aktualnego szablonu."},
            { "msg_bledny_szablon", "Wybrany plik nie jest poprawnym szablonem GaldeVo." + "\n"
                                   + "Wskaż prawidłowy plik do konwersji lub utwórz nowy szablon w programie."},
            #endregion

            #region ExcelHelper
            { "excel_helper_arkusz_niezgodny", "Arkusz niezgodny: "},
            { "excel_helper_brak_arkusza", "Nie znaleziono arkusza: "},
            { "excel_helper_blad", "Błąd"}
            #endregion
        };

        /// <summary>
        /// English table, chosen when the setting is "eng". getName never falls back from one table
        /// to the other. A key present in only one table therefore works in that language and
        /// throws in the other, so new keys must be added to both. Values containing "|" are
        /// description and pattern pairs in the form file dialog filters take, for example "Excel
        /// (*.xlsx)|*.xlsx". "main_window_culture" holds a culture name ("en-GB" here, "pl-PL" in
        /// the Polish table) rather than display text. The #region blocks only group entries in the
        /// editor and do not change the dictionary.
        /// </summary>
        private static Dictionary<string, string> eng = new Dictionary<string, string>
        {
            #region Common
            { "wb", "Bank statement"},
            { "kr", "Account books"},
            { "fa", "Invoices"},
            { "vat", "Records of purchase and sale"},
            { "v7m", "Tax evidence with VAT-7 declaration "},
            { "v7k", "Tax evidence with VAT-7K declaration"},
            { "mag", "Warehouse"},
            { "ewp", "Revenue ledger"},
            { "pkpir", "Revenue and expense ledger"},
            #endregion
            #region Ustawienia
            #region Common
            { "ustawienia_zapisz_button", "Save"},
            { "ustawienia_anuluj_button", "Cancel"},
            { "ustawienia_jezyk_label", "Language"},
            #endregion
            #endregion

            #region Main_window
            #region Common
            { "main_window_msg_licencja_wygasla", "Your license has expired."},
            { "main_window_msg_kup_nowa", "Buy a new license."},
            { "main_window_msg_licencja_wazna_przez", "Your license is valid for "},
            { "main_window_msg_dzien", " day."},
            { "main_window_msg_dni", " days."},
            { "main_window_msg_brak_aplikacji_tresc", "Program requires Excel 2007 or later. The application will be closed."},
            { "main_window_msg_brak_aplikacji_nag", "Excel is missing "},
            { "main_window_msg_blad_uruchomienia", "Program error."},
            { "main_window_msg_bledny_plik", "Invalid .xlsx (Excel) file"},
            { "main_window_plik_skoroszyt", "Excel (*.xlsx)|*.xlsx"},
            { "main_window_plik_xml", "XML file|*.xml|All files (*.*)|*.*"},
            #endregion
            #region Open/save file
            { "main_window_msg_brak_pliku", "File does not exist."},
            { "main_window_msg_wersja_demo_1", "Demo version works only for bank statements."},
            { "main_window_msg_wersja_demo_2", "File details. Form code: "},
            { "main_window_msg_wersja_demo_3", ", schema version: "},
            { "main_window_msg_plik_nie_obslugiwany", "Unsupported JPK file"},
            { "main_window_msg_nieobslugiwany_1", "Unsupported schema version. Form code: "},
            { "main_window_msg_nieobslugiwany_2", ", schema version: "},
            { "main_window_msg_poprawnie_wygenerowano", "JPK file has been generated correctly. Do you want to open its location?"},
            { "main_window_msg_poprawnie_wygenerowano_demo", "Warning! The generated file may not contain all entered data. Demo version is used only to introduce the program and read only the first two records from a given section of the JPK. Do you want to open the file location?"},
            { "main_window_msg_otwieranie", "File opening"},
            { "main_window_msg_nie_mozna_otworzyc", "Can not open file location: "},
            { "main_window_msg_blad_generowania", "File generation error."},
            { "main_window_msg_blad_odczytu_xml", "Error reading jpk file."},
            { "main_window_msg_brak_naglowek", "There are no defined element: Header (Naglowek)"},
            { "main_window_msg_brak_kod", "There are no defined element: FormCode (KodFormularza)"},
            { "main_window_msg_niepoprawny_kod", "Invalid element value FormCode (KodFormularza): "},
            { "main_window_plik_bledny_jpk", "Invalid JPK file."},
            { "main_window_plik_bledny", "Invalid .xlsx (Excel) file"},
            { "main_window_msg_otworz_excel", "Do you want to open the saved .xlsx file (Excel)?"},
            { "main_window_msg_otworz_excel_demo", "Warning! The generated file may not contain all entered data. Demo version is only used to introduce the program and saves only the first five records from a given section of the JPK. Do you want to open the .xlsx file (Excel)?"},
            #endregion
            #region Window
            { "main_window_ustawienia_button", "Settings"},
            { "main_window_doNotValidateCheckBox", "Don't validate xml"},
            { "main_window_newTemplate_SplitButton", "New Template"},
            { "main_window_openFile_SplitButton", "Open"},
            { "main_window_excelToJpk_SplitButton", "Excel to JPK"},
            { "main_window_jpkToExcel_SplitButton", "JPK to Excel"},
            { "main_window_przygotuj_groupBox", "Prepare JPK"},
            { "main_window_przetworz_groupBox", "Process"},
            { "main_window_podmiotEdit_button", "Edit company info"},
            { "main_window_pomoc_link", "Help"},
            { "main_window_culture", "en-GB"},
            { "main_window_licencja_dla", "Licencse for:"},
            { "main_window_additionalTest_checkbox", "Check for duplicate invoice numbers"},
            { "main_window_convert_to_jpk_vat_3_checkbox", "Convert to JPK VAT (verison 3)"},
            { "main_window_convert_to_jpk_v7m_checkbox", "Convert to JPK V7M"},
            { "main_window_convert_to_jpk_v7k_checkbox", "Convert to JPK V7K"},
            { "main_window_nip_label", "TIN:"},
            { "main_window_export_Button", "Save as Excel"},
            { "main_window_jpkFileOpen_Button", "Browse"},
            { "main_window_jpkFilePath_Label", "JPK File"},
            #endregion
            #region Convert
            { "main_window_msg_blad_odczytu_jpk", "Problem reading JPK file from the chosen location. Check if the file exists and you have access to it."},
            { "main_window_msg_blad_odczytu_excel", "Problem reading .xlsx (Excel) file from the chosen location. Check if the file exists, you have access to it and it is not open in diffrent window."},
            { "main_window_kup_pelna_wersje", "Buy the full version at "},
            #endregion
            #endregion
            #region Podmiot
            #region Common
            { "podmiot_nazwa_Label", "Full name"},
            { "podmiot_nip_Label", "TIN"},
            { "podmiot_email_Label", "Email"},
            { "podmiot_regon_Label", "REGON"},
            { "podmiot_ulica_Label", "Street"},
            { "podmiot_nr_domu_Label", "House no."},
            { "podmiot_nr_lokalu_Label", "Premises no."},
            { "podmiot_miejscowosc_Label", "City"},
            { "podmiot_kod_pocztowy_Label", "Post code"},
            { "podmiot_poczta_Label", "Post office"},
            { "podmiot_gmina_Label", "Commune"},
            { "podmiot_powiat_Label", "District"},
            { "podmiot_wojewodztwo_Label", "Province"},
            { "podmiot_kod_kraju_Label", "Country code"},
            { "podmiot_kod_waluty_Label", "Default currency code"},
            { "podmiot_kod_urzedu_Label", "IRS Code"},
            { "podmiot_nazwa_systemu_Label", "System name"},
            { "podmiot_zapisz_button", "Save"},
            { "podmiot_anuluj_button", "Cancel"},
            #endregion
            #endregion
            #region CrashHandler
            { "crash_report_ukryj", "Hide report details."},
            { "crash_report_szczegoly", "To check what is included in the report, click here."},
            { "crash_report_info_label", "To help us solve this problem, please send a crash report to us by clicking Send. Report is sent confidentially and anonymously."},
            { "crash_report_wyslij_button", "Send"},
            { "crash_report_anuluj_button", "Cancel"},
            #endregion
            #region Nowy szablon
            #region Common
            { "nowy_szablon_typPliku_Label", "JPK file type:"},
            { "nowy_szablon_nazwaPliku_Label", "File name:"},
            { "nowy_szablon_lokalizacja_Label", "Path:"},
            { "nowy_szablon_path_button", "Explore"},
            { "nowy_szablon_ok_button", "OK"},
            { "nowy_szablon_cancel_button", "Cancel"},
            { "nowy_szablon_nowySzablon_checkBox", "Open created template"},
            #endregion
            #region Messages
            { "nowy_szablon_msg_lok_pliku", "Enter path to save file"},
            { "nowy_szablon_msg_nazwa_pliku", "Enter file name"},
            { "nowy_szablon_msg_typ_pliku", "Choose file type"},
            { "nowy_szablon_msg_folder_plik_bledny", "The specified folder or file name is incorrect."},
            { "nowy_szablon_msg_folder_bledny_1", "The specified folder ("},
            { "nowy_szablon_msg_folder_bledny_2", ") does not exist. Do you want to create a new folder?"},
            { "nowy_szablon_msg_plik_istnieje_1", "The specified file ("},
            { "nowy_szablon_msg_plik_istnieje_2", ") does not exist. Do you want to overwrite it?"},
            #endregion
            #endregion
            #region Messages
            { "walidacja_pole", "Field ["},
            { "walidacja_wymagane", "] is required.\n"},
            { "walidacja_bledna_data", "] - incorrect date format.\n"},
            { "walidacja_bledna_liczba", "] - incorrect number format.\n"},
            { "walidacja_vat_duplikat_sprzedaz", "The Sales ('Sprzedaż') tab contains duplicate invoice numbers. Check that the invoices of the given numbers have been entered correctly:"},
            { "walidacja_vat_duplikat_zakup", "In the Purchase ('Zakup') tab, there are duplicate invoice numbers. Check that the invoices of the given numbers have been entered correctly:"},
            { "walidacja_vat_duplikat_zakup_2", " Contractor TIN: "},
            { "msg_blad_walidacji_xml", "An error occurred while validating XML. The validation has been carried out."},
            { "msg_jpk_niezgodny_ze_struktura", "JPK file is not compatible with the structure. To generate a JPK file please correct data.\n\n"},
            { "msg_list_bledow", "Errors:\n"},
            { "msg_lista_ostrzezen", "Warnings:\n"},
            { "msg_blad_danych", "Invalid data."},
            { "msg_blad_uruchomienia_excel", "Error opening excel"},
            { "msg_bledy_w_pliku", "There are errors in .xlsx (Excel) file. To generate JPK file please correct data. \n"},
            { "msg_blad_zapisu_xls", "Error while saving .xlsx (Excel) file."},
            { "msg_blad", "Error"},
            { "msg_wymagany_wpis", "At least one entry is required in the spreadsheet: "},
            { "msg_brak_nip_w_licencji", "Used TIN in file is not covered with license.\n"},
            { "msg_bledna_struktura_jpk", "Invalid JPK file structure."},
            { "msg_brak_dostepu", "Access is denied"},
            { "msg_hresult", "Exception from HRESULT: 0x800A03EC"},
            { "msg_plik_xls", "Excel (*.xlsx)|*.xlsx"},
            { "msg_more_errors", "This file contain more errors, to see them fix above."},
            { "msg_brak_walidacja", "Używasz szablonu utworzonego w poprzedniej wersji programu. " + "\n" +
                                      "Nowy szablon zawiera dodatkowy arkusz 'Walidacja' z rozszerzonymi funkcjami walidacji." + "\n" + "\n"
                                      + "JPK zostanie przygotowany prawidłowo, ale jesli chcesz mieć dostęp do arkusza walidacji, użyj aktualnego szablonu."},
            { "msg_bledny_szablon", "Wybrany plik nie jest poprawnym szablonem GaldeVo." + "\n"
                                   + "Wskaż prawidłowy plik do konwersji lub utwórz nowy szablon w programie."},
            #endregion

            #region ExcelHelper
            { "excel_helper_arkusz_niezgodny", "Incorrect sheet: "},
            { "excel_helper_brak_arkusza", "Sheet not found: "},
            { "excel_helper_blad", "Error"}
            #endregion
        };

        /// <summary>
        /// Lookup for a windowed key. The parts are joined with an underscore, so ("podmiot",
        /// "nip_Label") looks up "podmiot_nip_Label", which gives "NIP" in Polish and "TIN" in
        /// English. String concatenation treats a null part as empty, so (null, "x") looks up "_x".
        /// That fails like any other unknown key, not as a null-argument error.
        /// </summary>
        public static string getName(string window_name, string elementName)
        {
            // Polish is the starting choice, so a setting of null, "ENG", "en" or any other value
            // than exactly "eng" ends up with the Polish table.
            var languageDictionary = pl;
            // The setting is read on every call and not cached, so changing it affects every later
            // lookup. Controls that were already filled keep their old text until set is called
            // for them again.
            if (Properties.Settings.Default.Language == "eng")
                languageDictionary = eng;

            // Only the indexer is inside the try. When the key is absent, the dictionary throws
            // KeyNotFoundException, which the catch below turns into a message.
            try
            {
                // The indexer is used instead of TryGetValue, so a missing key cannot quietly come
                // back as null and leave an empty caption.
                return languageDictionary[window_name + "_" + elementName];
            }
            catch (Exception e)
            {
                // Rethrown as a plain Exception whose message is the Polish "Brak tłumaczenia dla
                // " plus the full composed key, whichever language is selected. The original
                // exception is kept as InnerException.
                throw new Exception("Brak tłumaczenia dla " + window_name + "_" + elementName, e);
            }
        }
        /// <summary>
        /// Lookup for keys with no window prefix, such as "wb", "msg_blad" or the "walidacja_"
        /// fragments, or for a key the caller has already composed. Unlike the two-part form, a
        /// null elementName reaches the indexer as null. That raises ArgumentNullException, which
        /// is wrapped the same way as a missing key.
        /// </summary>
        public static string getName(string elementName)
        {
            var languageDictionary = pl;
            // Same table choice as the two-part overload: only the exact value "eng" switches to
            // English.
            if (Properties.Settings.Default.Language == "eng")
                languageDictionary = eng;

            try
            {
                // For example, "msg_blad" gives "Błąd" in Polish and "Error" in English.
                return languageDictionary[elementName];
            }
            catch (Exception e)
            {
                // The message carries only the key as passed, which makes it easy to find the
                // entry that is missing from the active table.
                throw new Exception("Brak tłumaczenia dla " + elementName, e);
            }
        }

        /// <summary>
        /// The control's Name is used as the element part of the key, so renaming a control in
        /// markup means renaming its key in both tables. An unnamed control gives a key ending in
        /// the underscore, which neither table contains, so the call throws. Content is replaced as
        /// a whole, so any existing content such as an image or panel is discarded.
        /// </summary>
        internal static void set(string window_name, Button element)
        {
            // For example, "main_window" with a button named "podmiotEdit_button" gives "Edytuj
            // dane firmy" or "Edit company info".
            element.Content = getName(window_name, element.Name);
        }
        /// <summary>
        /// CheckBox is a content control, so the caption goes into Content: "main_window" with
        /// "doNotValidateCheckBox" gives "Nie waliduj XML" or "Don't validate xml".
        /// </summary>
        internal static void set(string window_name, CheckBox element)
        {
            element.Content = getName(window_name, element.Name);
        }
        /// <summary>
        /// RadioButton also shows its caption through Content and follows the same prefix_Name key
        /// rule as the other overloads.
        /// </summary>
        internal static void set(string window_name, RadioButton element)
        {
            element.Content = getName(window_name, element.Name);
        }
        /// <summary>
        /// SplitButton takes its caption through Text rather than Content, which is why it has its
        /// own overload.
        /// </summary>
        internal static void set(string window_name, SplitButton element)
        {
            // For example, "main_window_openFile_SplitButton" gives "Otwórz" or "Open".
            element.Text = getName(window_name, element.Name);
        }
        /// <summary>
        /// A GroupBox shows its caption in Header, while its Content holds the child controls, so
        /// writing Content here would replace the whole group's contents.
        /// </summary>
        internal static void set(string window_name, GroupBox element)
        {
            // For example, "main_window" with "przygotuj_groupBox" gives "Przygotuj JPK" or
            // "Prepare JPK".
            element.Header = getName(window_name, element.Name);
        }
        /// <summary>
        /// For example, "nowy_szablon" with a label named "typPliku_Label" gives "Typ pliku JPK:"
        /// or "JPK file type:".
        /// </summary>
        internal static void set(string window_name, Label element)
        {
            element.Content = getName(window_name, element.Name);
        }
        /// <summary>
        /// TextBlock is not a content control, so its text goes into Text. The type is written with
        /// its full namespace here, but the lookup is the same.
        /// </summary>
        internal static void set(string window_name, System.Windows.Controls.TextBlock element)
        {
            // The same key rule applies: for example, "main_window" with "jpkFilePath_Label" gives
            // "Plik JPK" or "JPK File".
            element.Text = getName(window_name, element.Name);
        }
    }
}
