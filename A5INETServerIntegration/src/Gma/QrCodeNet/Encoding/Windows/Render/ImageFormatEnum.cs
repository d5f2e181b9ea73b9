namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// Same as ImageFormat from System.Drawing
    /// </summary>
    public enum ImageFormatEnum
    {
        /// <summary>
        /// These numbers belong to this enum only and do not map onto System.Drawing's ImageFormat,
        /// which is a class.
        /// </summary>
        JPEG = 0,
        BMP  = 1,
        PNG  = 2,
        WDP  = 3,
        GIF  = 4,
        TIFF = 5
    }
}
