using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines facilities for data storage when updating Zip Archives.
	/// </summary>
	public interface IArchiveStorage
	{
		/// <summary>
		/// Gets a temporary output stream.
		/// </summary>
		/// <returns>The temporary output stream.</returns>
		Stream GetTemporaryOutput();

		/// <summary>
		/// Converts a temporary output stream to its final form.
		/// </summary>
		/// <returns>A <see cref="Stream">stream</see> that can be used to read
		/// the final output.</returns>
		Stream ConvertTemporaryToFinal();

		/// <summary>
		/// Make a temporary copy of the original stream.
		/// </summary>
		/// <param name="stream">The <see cref="Stream">stream</see> to copy.</param>
		/// <returns>A temporary output <see cref="Stream"/> that is a copy of the input.</returns>
		Stream MakeTemporaryCopy(Stream stream);

		/// <summary>
		/// Return a stream suitable for performing direct updates on the original source.
		/// </summary>
		/// <param name="stream">The current stream.</param>
		/// <returns>A stream suitable for direct updating.</returns>
		/// <remarks>If this is unsuitable the original stream may be returned.</remarks>
		Stream OpenForDirectUpdate(Stream stream);

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		void Dispose();

		/// <summary>
		/// Get the <see cref="FileUpdateMode"/> for this storage.
		/// </summary>
		FileUpdateMode UpdateMode { get; }
	}
}
