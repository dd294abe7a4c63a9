/*
 * Carries one install step's source file, target directory and two flags.
 */
namespace ObleBex.Screens.InstallUpdates
{
	public class InstallInfo
	{
		public string SourceFilePath { get; set; }
		public string TargetDir { get; set; }
		public bool IsExtraction { get; set; }
		public bool IsSoftwareVersion { get; internal set; }
	}
}
