/*
 * Groups FakturaItem rows with one FakturaCtrl, and FakturaWierszItem rows with one
 * FakturaWierszCtrl, under FaModel, a subclass of Model. Every value is a string, so nothing here
 * parses, checks or totals numbers or dates; callers read and write them as text. The FaModel
 * constructor creates both lists and both control objects, so a new model can take rows at once.
 * Dispose runs Model's own Dispose first, then empties both lists and drops both control objects.
 */
using JPK.Models;
using System.Collections.Generic;

namespace JPK.Models.FA
{
    /// <summary>
    /// LiczbaFaktur and WartoscFaktur are plain strings, so code that does arithmetic with them or
    /// with row values must parse them first.
    /// </summary>
    public class FakturaCtrl
    {
        public string LiczbaFaktur { get; set; }
        public string WartoscFaktur { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// One entry of FaModel.Faktura. Every field stays null until a caller sets it, because nothing
    /// here gives defaults, including the P_ fields.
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
        public string Error { get; set; }
    }
    /// <summary>
    /// The control object for FaModel.FakturaWiersz, held as strings in the same way as
    /// FakturaCtrl.
    /// </summary>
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
    public class FaModel : Model
    {
        /// <summary>
        /// Creating all four collection and control members here means a fresh FaModel never
        /// returns null from them. Stawka1 to Stawka5 are not set and start null.
        /// </summary>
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
        /// Stawka1 to Stawka5 are touched by neither the constructor nor Dispose, so they keep
        /// whatever value they have after disposal.
        /// </summary>
        public string Stawka1 { get; set; }
        public string Stawka2 { get; set; }
        public string Stawka3 { get; set; }
        public string Stawka4 { get; set; }
        public string Stawka5 { get; set; }

        /// <summary>
        /// Clear empties the existing list objects rather than replacing them, so any other code
        /// holding the same list reference sees it empty too. Afterwards FakturaCtrl and
        /// FakturaWierszCtrl are null, and reading FakturaCtrl.LiczbaFaktur would throw
        /// NullReferenceException. The public setters can put null into Faktura or FakturaWiersz,
        /// and a null list makes its Clear call throw. A second call only clears empty lists and
        /// reassigns null, so these steps do not fail on repeat.
        /// </summary>
        public override void Dispose()
        {
            // Model's Dispose runs while this model's lists and control objects are still filled.
            base.Dispose();
            Faktura.Clear();
            FakturaCtrl = null;
            FakturaWiersz.Clear();
            FakturaWierszCtrl = null;
        }
    }
}
