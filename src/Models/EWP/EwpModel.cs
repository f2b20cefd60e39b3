/*
 * Extends Model with one EwpCtrl and a list of EwpWiersz rows, both built in the constructor so
 * neither starts null.
 */
using System.Collections.Generic;

namespace JPK.Models.EWP
{
    public class EwpModel : Model
    {
        public EwpModel()
        {
            EwpCtrl = new EwpCtrl();
            EwpWiersz = new List<EwpWiersz>();
            LoadFinished = false;
        }

        public EwpCtrl EwpCtrl;
        public List<EwpWiersz> EwpWiersz;

        /// <summary>
        /// Runs base cleanup first, then also nulls inherited Naglowek and Podmiot and EwpCtrl, but
        /// empties the row list in place, so anyone holding that list sees it emptied.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Naglowek = null;
            Podmiot = null;
            EwpCtrl = null;
            EwpWiersz.Clear();
        }
    }
}
