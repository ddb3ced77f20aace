namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines whether Zip64 extensions are required to write a <see cref="ZipEntry">Entry</see>.
	/// </summary>
	public enum UseZip64
	{
		/// <summary>
		/// Zip64 will not be forced on entries during processing.
		/// </summary>
		Off,
		/// <summary>
		/// Zip64 should always be used.
		/// </summary>
		On,
		/// <summary>
		/// #ZipLib will determine use based on entry values when added to archive.
		/// </summary>
		Dynamic,
	}
}
