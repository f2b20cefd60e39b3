/*
 * Declares an internal enum of nineteen type tags, six ending in Debug.
 */
namespace JPK.Helpers
{
    enum JpkType { VAT, VAT2, VAT3, V7M, V7K, KR, MAG, WB, FA, FA2, FA3, PKPIR2, EWP, VATDebug, VAT2Debug, VAT3Debug, V7MDebug, FADebug, FA3Debug };
}
