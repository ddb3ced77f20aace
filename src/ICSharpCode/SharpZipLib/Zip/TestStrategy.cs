namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines how far testing of an archive goes.
	/// </summary>
	public enum TestStrategy
	{
		/// <summary>
		/// Stop at the first error found.
		/// </summary>
		FindFirstError,

		/// <summary>
		/// Look for all errors.
		/// </summary>
		FindAllErrors,
	}
}
