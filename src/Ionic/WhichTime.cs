/*
 * Selects one of three timestamps, named atime, mtime and ctime.
 */
namespace Ionic
{
    enum WhichTime
    {
        atime,
        mtime,
        ctime
    }
}
