/*
 * Chooses how EPS output draws each QR module: as squares or as an image.
 */
namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum EpsModuleDrawingTechnique
    {
        Squares = 0,
        Image = 1
    }
}
