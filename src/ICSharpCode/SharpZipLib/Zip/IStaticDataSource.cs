using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Provides a static version of <see cref="IDynamicDataSource"/> 
	/// </summary>
	public interface IStaticDataSource
	{
		/// <summary>
		/// Get a <see cref="System.IO.Stream"/> to use as a source for an entry's data.
		/// </summary>
		/// <returns>Returns a new <see cref="System.IO.Stream"/> to use as an entry source.</returns>
		Stream GetSource();
	}

	/// <summary>
	/// Defines external data source providing accessible for data based on a <see cref="ZipEntry"/>.
	/// Where an entry is stored externally within a zip.
	/// </summary>
	public interface IDynamicDataSource
	{
		/// <summary>
		/// Get a source for a <see cref="ZipEntry">zip archive  entry</see>
		/// </summary>
		/// <param name="entry">The entry to get a source for.</param>
		/// <param name="name">The name for the entry.</param>
		/// <returns>Returns a <see cref="System.IO.Stream">stream</see> for the <paramref name="entry">specified</paramref>.</returns> 
		Stream GetSource(ZipEntry entry, string name);
	}
}
