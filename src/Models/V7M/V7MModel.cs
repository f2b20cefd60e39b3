/*
 * Extends Model with a Deklaracja plus Sprzedaz and Zakup lists, each list paired with its own
 * Ctrl object. The constructor builds all five and sets LoadFinished to false, and Dispose
 * releases them.
 */
using System.Collections.Generic;

namespace JPK.Models.V7M
{
    public class V7MModel : Model
    {
        public V7MModel()
        {
            Deklaracja = new Deklaracja();
            SprzedazCtrl = new SprzedazCtrl();
            Sprzedaz = new List<SprzedazItem>();
            ZakupCtrl = new ZakupCtrl();
            Zakup = new List<ZakupItem>();
            LoadFinished = false;
        }

        /// <summary>
        /// Public fields, so any code may replace them; nothing keeps a Ctrl object in step with
        /// its list, for example its row count with Zakup.Count.
        /// </summary>
        public Deklaracja Deklaracja;
        public SprzedazCtrl SprzedazCtrl;
        public List<SprzedazItem> Sprzedaz;
        public ZakupCtrl ZakupCtrl;
        public List<ZakupItem> Zakup;

        /// <summary>
        /// Base cleanup runs first; then Naglowek, Podmiot and both Ctrl fields become null while
        /// both lists are cleared in place, so earlier references to them see an empty list.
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
}
