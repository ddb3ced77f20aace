/*
 * Three flavors, Store, Fast and Slow; Store, as first member, is zero.
 */
namespace Ionic.Zlib
{
    enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }
}
