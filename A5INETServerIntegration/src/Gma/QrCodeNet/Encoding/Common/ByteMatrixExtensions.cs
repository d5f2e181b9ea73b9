/*
 * Converts a ByteMatrix into a square TriStateMatrix. A cell holding -1 is left unset, and any
 * other value becomes true when nonzero. The two methods differ only in the status each cell is
 * tagged with: NoMask or Data.
 */
using System.Text;

using Gma.QrCodeNet.Encoding.DataEncodation;
using Gma.QrCodeNet.Encoding.Masking;

namespace Gma.QrCodeNet.Encoding.Common
{
    internal static class ByteMatrixExtensions
    {
        internal static TriStateMatrix ToBitMatrix(this ByteMatrix byteMatrix)
        {
            // The size comes from Width alone, while the inner loop runs over Height, so the input
            // is assumed square. The source is read as [col, row] and written as [row, col].
            var bitMatrix = new TriStateMatrix(byteMatrix.Width);

            for (int row = 0; row < byteMatrix.Width; row++)
            {
                for (int col = 0; col < byteMatrix.Height; col++)
                {
                    if (byteMatrix[col, row] != -1)
                        bitMatrix[row, col, MatrixStatus.NoMask] = (byteMatrix[col, row] != 0);
                }
            }

            return bitMatrix;
        }

        internal static TriStateMatrix ToPatternBitMatrix(this ByteMatrix byteMatrix)
        {
            var bitMatrix = new TriStateMatrix(byteMatrix.Width);

            for (int row = 0; row < byteMatrix.Width; row++)
            {
                for (int col = 0; col < byteMatrix.Height; col++)
                {
                    if (byteMatrix[col, row] != -1)
                        bitMatrix[row, col, MatrixStatus.Data] = (byteMatrix[col, row] != 0);
                }
            }

            return bitMatrix;
        }
    }
}
