/*
 * Three stream formats, ZLIB, DEFLATE and GZIP, each given explicit numbers.
 */
namespace Ionic.Zlib
{
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
