/*
 * Three strategy values; Default, as the first member, is zero.
 */
namespace Ionic.Zlib
{
    public enum CompressionStrategy
    {
        Default,
        Filtered,
        HuffmanOnly
    }
}
