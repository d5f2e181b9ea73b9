namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// Codewords that are not yet placed into Matrix or unmasked original codewords
    /// that have been placed are accessed via Data. Masked codewords are accessed via NoMask.
    /// </summary>
    public enum MatrixStatus
    {
        /// <summary>
        /// No value in this matrix cell
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Values are distinct bits, but without the Flags attribute a combined value prints as a
        /// number.
        /// </summary>
        NoMask = 0x01,

        /// <summary>
        /// In case that data has not yet been placed into matrix then Data describes Codeword
        /// that was before not placed into matrix.
        /// In case that masking has already been done then Data field describes unmasked value.
        /// </summary>
        Data = 0x02
    }
}
