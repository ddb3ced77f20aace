namespace Ionic.Zip
{
    /// <summary>
    /// Options for using ZIP64 extensions when saving zip archives.
    /// </summary>
    public enum Zip64Option
    {
        /// <summary>
        /// Do not use ZIP64 extensions when writing zip archives.
        /// </summary>
        Default = 0,
        
        /// <summary>
        /// Never is an alias of Default; both are 0, so they compare equal and ToString may print
        /// either name. AsNecessary and Always follow as 1 and 2.
        /// </summary>
        Never = 0,
        
        /// <summary>
        /// Use ZIP64 extensions when writing zip archives, as necessary.
        /// </summary>
        /// <remarks>
        /// When creating ZIP64 archives or entries, ZIP64 Extensions are
        /// required for entries with uncompressed or compressed size major than
        /// 0xFFFFFFFF bytes or for zip archives with entries more than 65535.
        /// </remarks>
        AsNecessary = 1,
        
        /// <summary>
        /// Always use ZIP64 extensions when writing zip archives, even when
        /// unnecessary.
        /// </summary>
        Always = 2,
    }
}
