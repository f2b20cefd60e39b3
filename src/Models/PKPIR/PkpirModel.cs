/*
 * Extends Model with one PkpirCtrl, one PkpirInfo and two row lists, PkpirSpis and PkpirWiersz.
 * The constructor builds all four and sets LoadFinished to false, and Dispose releases them.
 */
using System.Collections.Generic;

namespace JPK.Models.PKPIR
{
    public class PkpirModel : Model
    {
        public PkpirModel()
        {
            PkpirCtrl = new PkpirCtrl();
            PkpirInfo = new PkpirInfo();
            PkpirSpis = new List<PkpirSpis>();
            PkpirWiersz = new List<PkpirWiersz>();
            LoadFinished = false;
        }

        /// <summary>
        /// Public fields rather than properties, so reflection over properties or property-based
        /// data binding will not see them.
        /// </summary>
        public PkpirCtrl PkpirCtrl;
        public PkpirInfo PkpirInfo;
        public List<PkpirSpis> PkpirSpis;
        public List<PkpirWiersz> PkpirWiersz;

        /// <summary>
        /// After base cleanup the inherited Naglowek and Podmiot and both single objects become
        /// null while both lists are cleared in place and stay usable; the statements here do not
        /// throw if run a second time.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Naglowek = null;
            Podmiot = null;
            PkpirCtrl = null;
            PkpirInfo = null;
            PkpirSpis.Clear();
            PkpirWiersz.Clear();
        }
    }
}
