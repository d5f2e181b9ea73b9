// REPLACEMENT for the renderers of the vendored QR code library, which is not in the tree: they draw
// a BitMatrix with System.Drawing (GraphicsRenderer) or as SVG text (SVGRenderer).
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// The pixel size of one module and of the whole image, quiet zone included.
    /// </summary>
    public struct DrawingSize
    {
        public DrawingSize(int ModuleSize, int CodeWidth)
        {
            this.ModuleSize = ModuleSize;
            this.CodeWidth = CodeWidth;
        }

        public int ModuleSize { get; private set; }
        public int CodeWidth { get; private set; }
    }

    public class FixedModuleSize : ISizeCalculation
    {
        readonly int m_ModuleSize;
        readonly QuietZoneModules m_QuietZone;

        public FixedModuleSize(int ModuleSize, QuietZoneModules QuietZone)
        {
            m_ModuleSize = ModuleSize;
            m_QuietZone = QuietZone;
        }

        public DrawingSize GetSize(int matrixWidth)
        {
            return new DrawingSize(m_ModuleSize, (matrixWidth + 2 * (int)m_QuietZone) * m_ModuleSize);
        }
    }

    public class FormColor
    {
        public FormColor(Color Color)
        {
            this.Color = Color;
        }

        public Color Color { get; private set; }
    }

    public class GraphicsRenderer
    {
        readonly ISizeCalculation m_Size;
        readonly Brush m_Dark, m_Light;

        public GraphicsRenderer(ISizeCalculation Size, Brush Dark, Brush Light)
        {
            m_Size = Size;
            m_Dark = Dark;
            m_Light = Light;
        }

        public void WriteToStream(BitMatrix Matrix, ImageFormat Format, Stream Output)
        {
            DrawingSize Size = m_Size.GetSize(Matrix.Width);
            int Offset = (Size.CodeWidth - Matrix.Width * Size.ModuleSize) / 2;
            using (Bitmap Image = new Bitmap(Size.CodeWidth, Size.CodeWidth))
            {
                using (Graphics Canvas = Graphics.FromImage(Image))
                {
                    Canvas.FillRectangle(m_Light, 0, 0, Size.CodeWidth, Size.CodeWidth);
                    for (int Row = 0; Row < Matrix.Width; Row++)
                        for (int Column = 0; Column < Matrix.Width; Column++)
                            if (Matrix[Column, Row])
                                Canvas.FillRectangle(m_Dark, Offset + Column * Size.ModuleSize, Offset + Row * Size.ModuleSize, Size.ModuleSize, Size.ModuleSize);
                }
                Image.Save(Output, Format);
            }
        }
    }

    public class SVGRenderer
    {
        readonly ISizeCalculation m_Size;
        readonly FormColor m_Dark, m_Light;

        public SVGRenderer(ISizeCalculation Size, FormColor Dark, FormColor Light)
        {
            m_Size = Size;
            m_Dark = Dark;
            m_Light = Light;
        }

        static string Hex(Color Color)
        {
            return "#" + Color.R.ToString("x2") + Color.G.ToString("x2") + Color.B.ToString("x2");
        }

        public string WriteToString(BitMatrix Matrix)
        {
            DrawingSize Size = m_Size.GetSize(Matrix.Width);
            int Offset = (Size.CodeWidth - Matrix.Width * Size.ModuleSize) / 2;
            StringBuilder Svg = new StringBuilder();
            Svg.AppendFormat("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{0}\" viewBox=\"0 0 {0} {0}\">", Size.CodeWidth);
            Svg.AppendFormat("<rect width=\"{0}\" height=\"{0}\" fill=\"{1}\"/>", Size.CodeWidth, Hex(m_Light.Color));
            for (int Row = 0; Row < Matrix.Width; Row++)
                for (int Column = 0; Column < Matrix.Width; Column++)
                    if (Matrix[Column, Row])
                        Svg.AppendFormat("<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{2}\" fill=\"{3}\"/>", Offset + Column * Size.ModuleSize, Offset + Row * Size.ModuleSize, Size.ModuleSize, Hex(m_Dark.Color));
            Svg.Append("</svg>");
            return Svg.ToString();
        }
    }
}
