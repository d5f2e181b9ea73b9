namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// How strong QR code is - with levels: L - approximately 7% corrupted codewords can be restored by QR reader,
    /// M - 15%, Q - 25%, H - 30%.
    /// </summary>
    public enum ErrorCorrectionLevel
    {
        /// <summary>
        /// Values 0 to 3 follow recovery strength from L to H, so L is the default.
        /// </summary>
        L = 0x00,
        M = 0x01,
        Q = 0x02,
        H = 0x03
    }
}
