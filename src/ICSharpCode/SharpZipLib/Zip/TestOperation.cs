namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The operation in progress while testing an archive.
	/// </summary>
	public enum TestOperation
	{
		/// <summary>
		/// Stages an archive test reports, listed from setup to completion.
		/// </summary>
		Initialising,
		EntryHeader,
		EntryData,
		EntryComplete,
		MiscellaneousTests,
		Complete,
	}
}
