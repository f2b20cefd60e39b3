/*
 * A nested line held in ZamowienieItem.ZamowienieWiersz that repeats the parent's P_2AZ and
 * WartoscZamowienia as its own strings, so the two copies can diverge unless the filler keeps them
 * equal.
 */
namespace JPK.Models.FA3
{
    public class ZamowienieWierszItem
    {
        public string P_2AZ { get; set; }
        public string WartoscZamowienia { get; set; }
        public string P_7Z { get; set; }
        public string P_8AZ { get; set; }
        public string P_8BZ { get; set; }
        public string P_9AZ { get; set; }
        public string P_11NettoZ { get; set; }
        public string P_11VatZ { get; set; }
        public string P_12Z { get; set; }
        public string Error { get; set; }
    }
}
