namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The compression method.  Details about the various methods can be
	/// found in th ZIP specs.
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// The entry is stored uncompressed
		/// </summary>
		Stored = 0,

		/// <summary>
		/// The entry is Deflated (default)
		/// </summary>
		Deflated = 8,

		/// <summary>
		/// Deflate64 compression method
		/// </summary>
		Deflate64= 9,

		/// <summary>
		/// The entry is BZip2 compressed
		/// </summary>
		BZip2 = 11,

		/// <summary>
		/// The entry is WinZip AES encrypted
		/// </summary>
		WinZipAES = 99,
	}
}
