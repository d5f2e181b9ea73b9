/*
 * Data encoding modes as single bits 1, 2, 4 and 8, matching QR four-bit mode indicators.
 */
namespace Gma.QrCodeNet.Encoding.DataEncodation
{
    public enum Mode
    {
        Numeric = 1,
        Alphanumeric = 2,
        EightBitByte = 4,
        Kanji = 8,
    }
}
