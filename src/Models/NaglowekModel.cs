/*
 * Header data kept entirely as strings, plus an error text and flag, with both form-code objects
 * created in the constructor so callers can set their fields without null checks on a fresh
 * instance.
 */
using System;

namespace JPK.Models
{
    public class NaglowekModel : IDisposable
    {
        public NaglowekModel()
        {
            KodFormularza = new KodFormularzaModel();
            KodFormularzaDekl = new KodFormularzaModel();
            HasError = false;
        }
        public KodFormularzaModel KodFormularza { get; set; }
        public string WariantFormularza { get; set; }
        public string DataWytworzeniaJPK { get; set; }
        public string NazwaSystemu { get; set; }
        public string CelZlozenia { get; set; }
        public string KodUrzedu { get; set; }
        public string Rok { get; set; }
        public string Miesiac { get; set; }
        public string DomyslnyKodWaluty { get; set; }
        /// <summary>
        /// A second form code kept apart from KodFormularza, with its own variant in
        /// WariantFormularzaDekl.
        /// </summary>
        public KodFormularzaModel KodFormularzaDekl { get; set; }
        public string WariantFormularzaDekl { get; set; }
        public string DataDo { get; set; }
        public string DataOd { get; set; }
        public string Error { get; set; }
        public bool HasError { get; set; }
        public string Kwartal { get; set; }

        /// <summary>
        /// Has an empty body, so disposing releases nothing; Model.Dispose drops its reference to
        /// the header without calling this.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
