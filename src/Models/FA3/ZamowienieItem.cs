/*
 * A record that owns a nested list of ZamowienieWierszItem, created in the constructor so it is
 * empty, not null, until filled.
 */
using System.Collections.Generic;

namespace JPK.Models.FA3
{
    public class ZamowienieItem
    {
        public ZamowienieItem()
        {
            ZamowienieWiersz = new List<ZamowienieWierszItem>();
        }

        public string P_2AZ { get; set; }
        public string WartoscZamowienia { get; set; }
        /// <summary>
        /// The public setter lets callers replace or null this list.
        /// </summary>
        public List<ZamowienieWierszItem> ZamowienieWiersz { get; set; }
        public string Error { get; set; }
    }
}
