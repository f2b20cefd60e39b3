/*
 * Serializable records for a subject's identity, contact and address data and for a recent file
 * entry, all held as plain properties with no logic. TemplateCreator reads PodmiotModel fields
 * into header cells of a new template, and passes a path, NIP and extension to the recent file
 * list, the same three values RecentFileModel holds.
 */
using System;

namespace JPK.Models
{
    [Serializable]
    public class PodmiotModel
    {
        public string DomyslnyKodWaluty { get; set; }
        public string KodUrzedu { get; set; }
        public string PelnaNazwa { get; set; }
        public string NIP { get; set; }
        public string REGON { get; set; }
        public string Ulica { get; set; }
        public string NrDomu { get; set; }
        public string NrLokalu { get; set; }
        public string Miejscowosc { get; set; }
        public string KodPocztowy { get; set; }
        public string Poczta { get; set; }
        public string Gmina { get; set; }
        public string Powiat { get; set; }
        public string Wojewodztwo { get; set; }
        /// <summary>
        /// TemplateCreator compares this exactly with "PL" to choose between the domestic and the
        /// foreign address cells for FA3.
        /// </summary>
        public string KodKraju { get; set; }
        public string Error { get; set; }
        public string Email { get; set; }
        public string NazwaSystemu { get; set; }
        /// <summary>
        /// The foreign address fields are typed object rather than string, so whatever is stored is
        /// written to cells as it stands.
        /// </summary>
        public object ZagranicznyKodKraju { get; set; }
        public object ZagranicznyKodPocztowy { get; set; }
        public object ZagranicznyMiejscowosc { get; set; }
        public object ZagranicznyUlica { get; set; }
        public object ZagranicznyNrDomu { get; set; }
        public object ZagranicznyNrLokalu { get; set; }
        public string Rola { get; set; }
        public string ImiePierwsze { get; set; }
        public string Nazwisko { get; set; }
        public string DataUrodzenia { get; set; }

        public string Telefon { get; set; }
    }

    /// <summary>
    /// Holds one recent file: its path, the NIP it belongs to, and an extension such as the "xlsx"
    /// TemplateCreator passes.
    /// </summary>
    [Serializable]
    public class RecentFileModel
    {
        public string Extension { get; set; }
        public string Nip { get; set; }
        public string Path { get; set; }
    }
}
