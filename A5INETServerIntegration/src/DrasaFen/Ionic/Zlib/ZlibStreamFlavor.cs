/*
 * Marks ZLIB, DEFLATE or GZIP framing; values start at 1950, so none is zero.
 */
namespace DrasaFen.Ionic.Zlib
{
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
