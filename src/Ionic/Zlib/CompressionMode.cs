/*
 * Selects the direction of work, Compress or Decompress; Compress is zero.
 */
namespace Ionic.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress
    }
}
