namespace Ionic.Zip
{
    public enum ZipOption
    {
        /// <summary>
        /// Do not use ZIP64 extensions when writing zip archives.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Never shares the value 0 with Default, so both compare equal. The numbering 0, 1, 2 is
        /// the same as Zip64Option.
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
