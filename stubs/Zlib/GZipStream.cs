// REPLACEMENT for the vendored zlib library's GZipStream, which is not in the tree: it hands the work
// on to the framework's System.IO.Compression.GZipStream. The vendored CompressionMode numbers
// Compress and Decompress the other way round from the framework's, so the mode is mapped by name.
using System.IO;

namespace DrasaFen.Ionic.Zlib
{
	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(Stream Stream, CompressionMode Mode)
			: base(Stream, Mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress)
		{
		}
	}
}
