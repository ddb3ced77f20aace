namespace Ionic.Zip
{
    /// <summary>
    /// Picks what happens on a zip error: throw, skip the failing entry, retry the operation, or
    /// raise the error event and let the handler decide.
    /// </summary>
    public enum ZipErrorAction
    {
        /// <summary>
        /// Throw an exception when an error occurs during zip operations.
        /// </summary>
        Throw,
        /// <summary>
        /// When an error occurs during zip operations, skip the entry that caused the error, 
        /// and continue.
        /// </summary>
        Skip,

        /// <summary>
        /// When an error occurs during zip operations, retry the operation.
        /// </summary>
        Retry,
        
        /// <summary>
        /// When an error occurs, invoke the zip error event.
        /// </summary>
    InvokeErrorEvent,
    }
}
