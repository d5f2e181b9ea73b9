/*
 * Specializes DataCache for byte-array values, adding only a constructor that forwards its four
 * arguments to the base unchanged, defaulting to 20 MB, no folder or extension, and enabled.
 */
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Xml.Serialization;
using A5DotNetReentry;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using WelsaRex;
using System.Security;
using System.IO.Compression;
using System.Web.Configuration;

namespace DrasaFen
{
    public class TestDataCache : DataCache<byte[]>
    {
        public TestDataCache(int MaximumRAMInMB = 20, string WorkingFolder = null, string CacheFileExtension = null, bool Enabled = true)
            : base(MaximumRAMInMB, WorkingFolder, CacheFileExtension, Enabled)
        {
        }
    }
}
