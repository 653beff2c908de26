/*
 * Two kinds of stamp the program distinguishes.
 */
namespace PdfStamper
{
    public enum StampType
    {
        Signature,
        IntoProduction
    }
}
