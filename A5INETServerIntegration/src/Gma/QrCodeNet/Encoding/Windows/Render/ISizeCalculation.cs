namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// Much finer control of image result size than setting exact scale (with pictures smaller than module size in pixels)
    /// </summary>
    public interface ISizeCalculation
    {
        /// <summary>
        /// Maps a matrix width in modules to an image size, which need not be a whole multiple of
        /// it.
        /// </summary>
        DrawingSize GetSize(int matrixWidth);
    }
}
