/*
 * Creates a new Excel file for a given NIP and file type: it copies the type's template to a path
 * picked in a save dialog or given by the caller, fills the header sheet with the subject's data,
 * passes every worksheet to CloseWorkSheet, saves, optionally opens the file and adds it to the
 * recent file list. The dialog overload only picks the path and hands off to the path overload, so
 * both routes share the same filling logic. Header cell positions differ per type and are chosen
 * in one switch.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using JPK.Helpers;
using JPK.Models;
using Microsoft.Win32;
using OfficeOpenXml;

namespace JPK.Templates
{
    public class TemplateCreator : ExcelHelper
    {
        /// <summary>
        /// Presets the dialog to a default name in the Creator folder; cancelling the dialog
        /// creates nothing.
        /// </summary>
        internal void CreateNewFile(string nip, JpkType type, bool openFile = true)
        {
            var p = new PodmiotList();
            var saveFileDialog = new SaveFileDialog();
            // If this check fails, the dialog opens in its own default folder instead of the
            // GaldeVo\Creator folder under Documents.
            if (System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) != null)
            {
                saveFileDialog.InitialDirectory =
                    Path.GetFullPath(Path.GetFullPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\GaldeVo\Creator\"));
            }
            saveFileDialog.FileName = FileHelper.GetDefaultExcelName(saveFileDialog.InitialDirectory, JpkProp.Values[type].DefaultFileName);
            saveFileDialog.DefaultExt = ".xlsx";
            // The filter text comes from the language resources, so it must be in the dialog's
            // "label|pattern" form or setting Filter throws.
            saveFileDialog.Filter = LanguageHelper.getName("msg", "plik_xls");
            saveFileDialog.FileName = FileHelper.GetDefaultExcelName(saveFileDialog.InitialDirectory, JpkProp.Values[type].DefaultFileName);
            // ShowDialog returns a nullable bool; comparing with true treats both false and null
            // as cancel.
            if (saveFileDialog.ShowDialog() == true)
                CreateNewFile(nip, type, saveFileDialog.FileName, openFile);
        }

        /// <summary>
        /// Needs no dialog, so callers that already know the target path can call it directly.
        /// </summary>
        internal void CreateNewFile(string nip, JpkType type, string filePath, bool openFile = true)
        {
            var p = new PodmiotList();

            // Every value written to the header below comes from this lookup by NIP.
            PodmiotModel podmiot = p.GetData(nip);

            // Copies the template to filePath before EPPlus opens it, so the package loads the
            // template's sheets instead of starting an empty workbook.
            Helpers.Helper.CreateNewJPK(JpkProp.Values[type].ExcelTempPath, filePath);

            ExcelPackage pkg = new ExcelPackage(new FileInfo(filePath));
            ExcelWorkbook wb = pkg.Workbook;

            ExcelHelper h = new ExcelHelper();
            ExcelWorksheet naglowek = h.getWorkSheet(wb, 1, "Nagłówek");
            // Protection is lifted so the cells below can be written; CloseWorkSheet then runs on
            // each sheet before saving.
            naglowek.Protection.IsProtected = false;
            // Each template lays out its header differently. Cells are (row, column), 1-based, so
            // [13, 5] is E13. Cell B15 takes NazwaSystemu, KodUrzedu or DomyslnyKodWaluty
            // depending on the type; V7K has Kwartal in B14 and NazwaSystemu in B16.
            switch (type)
            {
                case JpkType.V7M:
                case JpkType.V7MDebug:
                case JpkType.V7K:
                    naglowek.Cells[type == JpkType.V7K ? 16 : 15, 2].Value = podmiot.NazwaSystemu;
                    // All three V7 variants share E13, E19 and E20 for name, NIP and email.
                    naglowek.Cells[13, 5].Value = podmiot.PelnaNazwa;
                    naglowek.Cells[19, 5].Value = podmiot.NIP;
                    naglowek.Cells[20, 5].Value = podmiot.Email;
                    break;
                case JpkType.VAT3:
                case JpkType.VAT3Debug:
                    // VAT3 places name, NIP and email higher, in E5 to E7.
                    naglowek.Cells[15, 2].Value = podmiot.NazwaSystemu;
                    naglowek.Cells[5, 5].Value = podmiot.PelnaNazwa;
                    naglowek.Cells[6, 5].Value = podmiot.NIP;
                    naglowek.Cells[7, 5].Value = podmiot.Email;
                    break;
                case JpkType.FA3:
                    naglowek.Cells[15, 2].Value = podmiot.KodUrzedu;
                    naglowek.Cells[4, 5].Value = podmiot.PelnaNazwa;
                    naglowek.Cells[5, 5].Value = podmiot.NIP;
                    // With no country code set, FA3 gets no address cells at all.
                    if (!string.IsNullOrEmpty(podmiot.KodKraju))
                    {
                        // Exact, case-sensitive match, so "pl" or "PL " takes the foreign branch.
                        if (podmiot.KodKraju == "PL")
                        {
                            naglowek.Cells[7, 5].Value = podmiot.Ulica;
                            naglowek.Cells[8, 5].Value = podmiot.NrDomu;
                            naglowek.Cells[9, 5].Value = podmiot.NrLokalu;
                            naglowek.Cells[10, 5].Value = podmiot.Miejscowosc;
                            naglowek.Cells[11, 5].Value = podmiot.KodPocztowy;
                            naglowek.Cells[12, 5].Value = podmiot.Gmina;
                            naglowek.Cells[13, 5].Value = podmiot.Powiat;
                            naglowek.Cells[14, 5].Value = podmiot.Wojewodztwo;
                        }
                        else
                        {
                            // Foreign addresses use E16 to E21, below the domestic block, and
                            // include the country code, which the domestic branch omits; Gmina,
                            // Powiat and Wojewodztwo are not written here.
                            naglowek.Cells[16, 5].Value = podmiot.KodKraju;
                            naglowek.Cells[17, 5].Value = podmiot.KodPocztowy;
                            naglowek.Cells[18, 5].Value = podmiot.Miejscowosc;
                            naglowek.Cells[19, 5].Value = podmiot.Ulica;
                            naglowek.Cells[20, 5].Value = podmiot.NrDomu;
                            naglowek.Cells[21, 5].Value = podmiot.NrLokalu;
                        }
                    }
                    break;
                default:
                    // Every other type gets the full address, REGON and country code; here B15 and
                    // B17 hold the currency and office codes while E15 to E17 hold Gmina, Powiat
                    // and Wojewodztwo.
                    naglowek.Cells[15, 2].Value = podmiot.DomyslnyKodWaluty;
                    naglowek.Cells[17, 2].Value = podmiot.KodUrzedu;
                    naglowek.Cells[5, 5].Value = podmiot.PelnaNazwa;
                    naglowek.Cells[6, 5].Value = podmiot.NIP;
                    naglowek.Cells[7, 5].Value = podmiot.REGON;
                    naglowek.Cells[9, 5].Value = podmiot.Ulica;
                    naglowek.Cells[10, 5].Value = podmiot.NrDomu;
                    naglowek.Cells[11, 5].Value = podmiot.NrLokalu;
                    naglowek.Cells[12, 5].Value = podmiot.Miejscowosc;
                    naglowek.Cells[13, 5].Value = podmiot.KodPocztowy;
                    naglowek.Cells[14, 5].Value = podmiot.Poczta;
                    naglowek.Cells[15, 5].Value = podmiot.Gmina;
                    naglowek.Cells[16, 5].Value = podmiot.Powiat;
                    naglowek.Cells[17, 5].Value = podmiot.Wojewodztwo;
                    naglowek.Cells[18, 5].Value = podmiot.KodKraju;
                    break;
            }

            // Every sheet, not just the header, goes through CloseWorkSheet before the single
            // save.
            foreach (ExcelWorksheet w in wb.Worksheets)
            {
                CloseWorkSheet(w);
            }

            // Writes all changes to filePath; nothing reaches disk before this call.
            pkg.Save();

            // The file is opened only when openFile is true; the recent list entry below is added
            // either way.
            if (openFile)
                Process.Start(filePath);
            // Added after saving, so the entry points to a file that already holds the filled
            // header.
            var f = new RecentFileList();
            f.AddFile(filePath, nip, "xlsx");
        }
    }
}
