/*
 * Row models for an FA invoice file in the debug namespace: FakturaItem holds one invoice's
 * fields, FakturaWierszItem one invoice line, and the two Ctrl classes the count and total pairs
 * for each section. FaModel, derived from Model, owns a list of each item type plus one Ctrl
 * object of each, all created in the constructor, so a fresh model never has null sections. Every
 * value is kept as a string, so no parsing or checking happens here.
 */
using System;
using JPK.Helpers;
using System.Collections.Generic;

namespace JPK.Models.Debug.FA
{
    /// <summary>
    /// Each Ctrl and Item type has its own Error string alongside its data, one per row or control
    /// block.
    /// </summary>
    public class FakturaCtrl
    {
        public string LiczbaFaktur { get; set; }
        public string WartoscFaktur { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// The P_ fields are not declared in numeric order (P_1 before P_106E_2, P_2A after P_23), so
    /// declaration order says nothing about order elsewhere.
    /// </summary>
    public class FakturaItem
    {
        public string NrFaKorygowanej { get; set; }
        public string OkresFaKorygowanej { get; set; }
        public string PrzyczynaKorekty { get; set; }
        public string P_1 { get; set; }
        public string P_106E_2 { get; set; }
        public string P_106E_3 { get; set; }
        public string P_106E_3A { get; set; }
        public string P_13_1 { get; set; }
        public string P_13_2 { get; set; }
        public string P_13_3 { get; set; }
        public string P_13_4 { get; set; }
        public string P_13_5 { get; set; }
        public string P_13_6 { get; set; }
        public string P_13_7 { get; set; }
        public string P_14_1 { get; set; }
        public string P_14_2 { get; set; }
        public string P_14_3 { get; set; }
        public string P_14_4 { get; set; }
        public string P_14_5 { get; set; }
        public string P_15 { get; set; }
        public string P_16 { get; set; }
        public string P_17 { get; set; }
        public string P_18 { get; set; }
        public string P_19 { get; set; }
        public string P_19A { get; set; }
        public string P_19B { get; set; }
        public string P_19C { get; set; }
        public string P_20 { get; set; }
        public string P_20A { get; set; }
        public string P_20B { get; set; }
        public string P_21 { get; set; }
        public string P_21A { get; set; }
        public string P_21B { get; set; }
        public string P_21C { get; set; }
        public string P_22A { get; set; }
        public string P_22B { get; set; }
        public string P_22C { get; set; }
        public string P_23 { get; set; }
        public string P_2A { get; set; }
        public string P_3A { get; set; }
        public string P_3B { get; set; }
        public string P_3C { get; set; }
        public string P_3D { get; set; }
        public string P_4A { get; set; }
        public string P_4B { get; set; }
        public string P_5A { get; set; }
        public string P_5B { get; set; }
        public string P_6 { get; set; }
        public string RodzajFaktury { get; set; }
        public string ZALPodatek { get; set; }
        public string ZALZaplata { get; set; }
        public string KursWaluty { get; set; }
        public string Error { get; set; }
    }

    public class FakturaWierszCtrl
    {
        public string LiczbaWierszyFaktur { get; set; }
        public string WartoscWierszyFaktur { get; set; }
        public string Error { get; set; }
    }

    public class FakturaWierszItem
    {
        public string P_10 { get; set; }
        public string P_11 { get; set; }
        public string P_11A { get; set; }
        public string P_12 { get; set; }
        public string P_2B { get; set; }
        public string P_7 { get; set; }
        public string P_8A { get; set; }
        public string P_8B { get; set; }
        public string P_9A { get; set; }
        public string P_9B { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Its Dispose is an override, so Model must declare Dispose as virtual or abstract.
    /// </summary>
    public class FaModel : Model, IDisposable
    {
        public FaModel()
        {
            Faktura = new List<FakturaItem>();
            FakturaCtrl = new FakturaCtrl();
            FakturaWiersz = new List<FakturaWierszItem>();
            FakturaWierszCtrl = new FakturaWierszCtrl();
        }
        public List<FakturaItem> Faktura { get; set; }
        public List<FakturaWierszItem> FakturaWiersz { get; set; }
        public FakturaCtrl FakturaCtrl { get; set; }
        public FakturaWierszCtrl FakturaWierszCtrl { get; set; }
        /// <summary>
        /// The five Stawka values are neither set by the constructor nor reset by Dispose: they
        /// start null and keep whatever was assigned.
        /// </summary>
        public string Stawka1 { get; set; }
        public string Stawka2 { get; set; }
        public string Stawka3 { get; set; }
        public string Stawka4 { get; set; }
        public string Stawka5 { get; set; }

        /// <summary>
        /// Base cleanup runs first. The two lists are emptied but kept, while the two Ctrl objects
        /// are set to null, so after Dispose reading FakturaCtrl.LiczbaFaktur throws
        /// NullReferenceException, whereas Faktura.Count is just 0.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Faktura.Clear();
            FakturaCtrl = null;
            FakturaWiersz.Clear();
            FakturaWierszCtrl = null;
        }
    }
}
