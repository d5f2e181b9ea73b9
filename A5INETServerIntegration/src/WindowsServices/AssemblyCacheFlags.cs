/*
 * Flags for picking an assembly cache; GAC, bit 0x2, is the only defined value.
 */
using System;

namespace WindowsServices
{
    [Flags]
    internal enum AssemblyCacheFlags
    {
        GAC = 0x2
    }
}
