using System;

namespace Ionic.Zip
{
    /// <summary>
    /// Values are the ZIP method codes, 0 for stored and 8 for deflate, the same numbers as the
    /// SharpZipLib enum.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// A constant representing the "Store" compression method (no
        /// compression).
        /// </summary>
        None = 0,

        /// <summary>
        /// A constant representing the "Deflate" compression method.
        /// </summary>
        Deflate = 8,

    }
    
    /// <summary>
    /// Numbering skips 2 and 3, so Unsupported keeps the value 4.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        None = 0,
        PkzipWeak = 1,

        /// <summary>
        /// An encryption algorithm that is not supported.
        /// </summary>
        Unsupported = 4,
    }
    
    /// <summary>
    /// Describes the source of a zip entry.
    /// </summary>
    public enum ZipEntrySource
    {
        /// <summary>
        /// No source for the data has been set. 
        /// </summary>
        None,
        
        /// <summary>
        /// The entry content is to be taken from the named file in the filesystem.
        /// </summary>
        FileSystem,
        
        /// <summary>
        /// The entry contents are to be taken from a stream.
        /// </summary>
        Stream,

        /// <summary>
        /// The entry was read from an existing zip file.
        /// </summary>
        ZipFile,

        /// <summary>
        /// The content for the ZipEntry will be written into the zip by invoking 
        /// a user-defined method of type <see cref="WriteDelegate"/>.
        /// </summary>
        WriteDelegate,
        
        /// <summary>
        /// The content for the ZipEntry will be written into the zip by reading 
        /// a stream that is generated on the fly by a user-defined method of type 
        /// <see cref="OpenDelegate"/>.
        /// </summary>
        JitStream,

        /// <summary>
        /// The entry is a file or directory added to the ZipOutputStream. 
        /// </summary>
        ZipOutputStream
    }


    /// <summary>
    /// Flags combine with |: DOS | Windows is 3, Unix | InfoZip1 is 12. None (0) means no timestamp
    /// format is set.
    /// </summary>
    [Flags]
    public enum ZipEntryTimestamp
    {
        None = 0,
        DOS = 0x1,
        Windows = 0x2,
        Unix = 0x4,
        InfoZip1 = 0x8
    }
}
