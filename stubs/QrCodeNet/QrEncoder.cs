// REPLACEMENT for the encoder of the vendored QR code library, which is not in the tree (only a few
// of its enums are): QrEncoder hands the encoding on to the QRCoder package and gives the symbol's
// modules, without a quiet zone, as a BitMatrix.
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// A square of modules; true is a dark module. Indexed [column, row].
    /// </summary>
    public class BitMatrix
    {
        readonly bool[,] m_Modules;

        public BitMatrix(int Width)
        {
            m_Modules = new bool[Width, Width];
        }

        public int Width { get { return m_Modules.GetLength(0); } }

        public bool this[int Column, int Row]
        {
            get { return m_Modules[Column, Row]; }
            set { m_Modules[Column, Row] = value; }
        }
    }

    public class QrCode
    {
        public QrCode(BitMatrix Matrix)
        {
            this.Matrix = Matrix;
        }

        public BitMatrix Matrix { get; private set; }
    }

    public class QrEncoder
    {
        readonly ErrorCorrectionLevel m_Level;

        public QrEncoder(ErrorCorrectionLevel Level)
        {
            m_Level = Level;
        }

        public QrCode Encode(string Content)
        {
            QRCodeGenerator.ECCLevel Level = m_Level == ErrorCorrectionLevel.L ? QRCodeGenerator.ECCLevel.L
                : m_Level == ErrorCorrectionLevel.M ? QRCodeGenerator.ECCLevel.M
                : m_Level == ErrorCorrectionLevel.Q ? QRCodeGenerator.ECCLevel.Q : QRCodeGenerator.ECCLevel.H;
            using (QRCodeGenerator Generator = new QRCodeGenerator())
            using (QRCodeData Data = Generator.CreateQrCode(Content, Level))
            {
                int Width = 17 + 4 * Data.Version;
                int Quiet = (Data.ModuleMatrix.Count - Width) / 2;
                BitMatrix Matrix = new BitMatrix(Width);
                for (int Row = 0; Row < Width; Row++)
                    for (int Column = 0; Column < Width; Column++)
                        Matrix[Column, Row] = Data.ModuleMatrix[Row + Quiet][Column + Quiet];
                return new QrCode(Matrix);
            }
        }
    }
}
