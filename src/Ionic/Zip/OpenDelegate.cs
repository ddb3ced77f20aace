/*
 * Two callbacks keyed by entry name: one returns a stream, one writes to a given stream.
 */
using System.IO;

namespace Ionic.Zip
{
    public delegate System.IO.Stream OpenDelegate(string entryName);
    public delegate void WriteDelegate(string entryName, Stream stream);
}
