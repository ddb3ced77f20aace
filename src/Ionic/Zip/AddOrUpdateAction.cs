using Ionic.Zlib;

namespace Ionic.Zip
{
    /// <summary>
    /// Whether an entry may only be added or also updated.
    /// </summary>
    internal enum AddOrUpdateAction
    {
        /// <summary>
        /// Whether an entry may only be added, or may also replace an existing entry with the same
        /// name.
        /// </summary>
        AddOnly,
        AddOrUpdate
    }

    /// <summary>
    /// Returns the compression level to use for a given file.
    /// </summary>
    public delegate CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);
}
