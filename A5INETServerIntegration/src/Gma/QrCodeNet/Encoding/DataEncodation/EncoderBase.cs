/*
 * Base class for per-mode data encoders. Subclasses supply the mode, the data bits and the width
 * of the character-count field. The base class builds the 4-bit mode indicator and the
 * character-count indicator from those.
 */
namespace Gma.QrCodeNet.Encoding.DataEncodation
{
    ///<summary>
    ///http://www.thonky.com/qr-code-tutorial/data-encoding
    ///</summary>
    public abstract class EncoderBase
    {
        #region abstract methods

        internal abstract Mode Mode { get; }
        internal abstract BitList GetDataBits(string content);
        protected abstract int GetBitCountInCharCountIndicator(int version);

        #endregion

        internal EncoderBase()
        {
        }

        #region protected methods

        /// <summary>
        /// By default this counts string characters; subclasses may override it to measure the
        /// length differently.
        /// </summary>
        protected virtual int GetDataLength(string content)
        {
            return content.Length;
        }

        #endregion

        #region public methods

        internal BitList GetModeIndicator()
        {
            // The Mode enum value is written in exactly 4 bits.
            return new BitList {{(int) Mode, 4}};
        }

        internal BitList GetCharCountIndicator(int characterCount, int version)
        {
            var result = new BitList();
            // The width depends on the version; for example, if a subclass returns 9, a count of
            // 11 is written as 9 bits.
            int bitCount = GetBitCountInCharCountIndicator(version);
            result.Add(characterCount, bitCount);
            return result;
        }

        #endregion
    }
}
