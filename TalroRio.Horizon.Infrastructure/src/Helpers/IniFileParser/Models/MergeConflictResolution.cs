namespace TalroRio.Horizon.Infrastructure.Helpers.IniFileParser.Models
{
	/// <summary>
	/// How a merge treats a key that stands in both collections.
	/// </summary>
	internal enum MergeConflictResolution
	{
		KeepExisting,
		Overwrite,
		AppendComments
	}
}
