namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Creates tagged data instances from raw extra data.
	/// </summary>
	interface ITaggedDataFactory
	{
		/// <summary>
		/// Builds tagged data for the extra-field block with this tag. Only count bytes of data
		/// starting at offset belong to it; the array may hold other blocks.
		/// </summary>
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
}
namespace ICSharpCode.SharpZipLib.Zip.Compression
{
	/// <summary>
	/// This enum contains the compression strategies.
	/// If the compression rate for a file is worse
	/// than expected you may try out different strategies.
	/// </summary>
	public enum DeflateStrategy
	{
		/// <summary>
		/// The default strategy.
		/// </summary>
		Default = 0,
		
		/// <summary>
		/// This strategy should be used when the data is filtered.
		/// </summary>
		Filtered = 1,
		
		/// <summary>
		/// This strategy will only allow huffman encoding and no string matching.
		/// </summary>
		HuffmanOnly = 2,
	}
}
