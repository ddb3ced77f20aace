namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines how an archive is updated.
	/// </summary>
	public enum FileUpdateMode
	{
		/// <summary>
		/// Updates are made to a temporary copy of the archive.
		/// </summary>
		Safe,

		/// <summary>
		/// Updates are made directly to the archive.
		/// </summary>
		Direct,
	}

	/// <summary>
	/// Receives the test status together with a message while an archive is tested.
	/// </summary>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
