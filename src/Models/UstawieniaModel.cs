/*
 * Internal settings holder with a single Language string.
 */
namespace JPK.Models
{
    class UstawieniaModel
    {
        public string Language { get; set; }
    }
}
