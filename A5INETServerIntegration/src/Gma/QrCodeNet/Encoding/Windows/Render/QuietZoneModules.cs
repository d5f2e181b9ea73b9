namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// Size of quiet zone around QR code in number of QR code modules
    /// </summary>
    public enum QuietZoneModules
    {
        /// <summary>
        /// No quite zone
        /// </summary>
        Zero = 0,

        /// <summary>
        /// The zone has the two modules width recommended by ISO/IEC standard.
        /// </summary>
        Two = 2,

        /// <summary>
        /// Default value of the quiet zone (4 modules).
        /// </summary>
        Four = 4
    }
}
