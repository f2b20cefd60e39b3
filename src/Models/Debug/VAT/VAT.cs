/*
 * VAT debug model with sales and purchase sections. VatModel builds both Ctrl objects and both
 * item lists in its constructor and clears them in Dispose. The purchase row type here has issuer
 * fields and columns K_42 to K_48, and all of its values are strings.
 */
using System;
using JPK.Helpers;
using System.Collections.Generic;

namespace JPK.Models.Debug.VAT
{

    public class VatModel : Model, IDisposable
    {
        public SprzedazCtrl SprzedazCtrl;
        public List<SprzedazItem> Sprzedaz;
        public ZakupCtrl ZakupCtrl;
        public List<ZakupItem> Zakup;

        /// <summary>
        /// The fields are public and settable, so replacing a list with null makes Dispose throw on
        /// Clear.
        /// </summary>
        public VatModel()
        {
            SprzedazCtrl = new SprzedazCtrl();
            Sprzedaz = new List<SprzedazItem>();
            ZakupCtrl = new ZakupCtrl();
            Zakup = new List<ZakupItem>();

            //LOAD DATA STATUS
            LoadFinished = false;
        }

        /// <summary>
        /// Naglowek and Podmiot are inherited members, nulled after base cleanup. The lists are
        /// cleared, not nulled, so they stay usable while the Ctrl fields become null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Naglowek = null;
            Podmiot = null;

            SprzedazCtrl = null;
            ZakupCtrl = null;

            Sprzedaz.Clear();
            Zakup.Clear();
        }
    }

    public class ZakupCtrl
    {
        public string LiczbaWierszyZakupow { get; set; }
        public string PodatekNaliczony { get; set; }
        public string Error { get; set; }
    }

    public class ZakupItem
    {
        public string AdresWystawcy { get; set; }
        public string DataWplywuFaktury { get; set; }
        public string K_42 { get; set; }
        public string K_43 { get; set; }
        public string K_44 { get; set; }
        public string K_45 { get; set; }
        public string K_46 { get; set; }
        public string K_47 { get; set; }
        public string K_48 { get; set; }
        public string LpZakupu { get; set; }
        public string NazwaWystawcy { get; set; }
        public string NrFaktury { get; set; }
        public string KodPodatku { get; set; }
        public string NrIdWystawcy { get; set; }
        public string Error { get; set; }
    }
}
