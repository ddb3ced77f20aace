/*
 * Callback signature that receives an entry name and a stream.
 */
using System.IO;

namespace Ionic.Zip
{
    public delegate void CloseDelegate(string entryName, Stream stream);
}
