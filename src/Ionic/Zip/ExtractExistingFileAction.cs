namespace Ionic.Zip
{
    /// <summary>
    /// Describes an action to take when overwriting an existing file during extraction
    /// from a zip raw entry.
    /// </summary>
    public enum ExtractExistingFileAction
    {
        /// <summary>
        /// Throw an exception when extracting an entry would overwrite an existing file.
        /// </summary>
        Throw,

        /// <summary>
        /// When extracting a file and a file of the same name already exists, overwrite it silently.
        /// </summary>
        OverwriteSilently,

        /// <summary>
        /// When extracting a file and a file of the same name already exists,
        /// just don't overwrite it.
        /// </summary>
        DoNotOverwrite,

        /// <summary>
        /// When extracting a file, and the file exists, invoke the ExtractProgress
        /// event, so that the calling application can decide what to do.
        /// </summary>
        InvokeExtractProgressEvent,
    }
}
