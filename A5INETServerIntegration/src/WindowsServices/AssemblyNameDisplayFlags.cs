/*
 * Bit flags choosing which parts of an assembly display name are included.
 */
using System;

namespace WindowsServices
{
    [Flags]
    internal enum AssemblyNameDisplayFlags
    {
        VERSION = 0x01,
        CULTURE = 0x02,
        PUBLIC_KEY_TOKEN = 0x04,
        PROCESSORARCHITECTURE = 0x20,
        RETARGETABLE = 0x80,
        /// <summary>
        /// ALL joins all five bits: 0x01|0x02|0x04|0x20|0x80 gives 0xA7.
        /// </summary>
        ALL = VERSION | CULTURE | PUBLIC_KEY_TOKEN |
            PROCESSORARCHITECTURE | RETARGETABLE
    }
}
