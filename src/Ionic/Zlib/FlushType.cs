/*
 * Five flush kinds, None through Finish, valued 0 to 4 in order.
 */
namespace Ionic.Zlib
{
    public enum FlushType { None, Partial, Sync, Full, Finish };
}
