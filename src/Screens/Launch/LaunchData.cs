/*
 * State data for the launch screen, holding a verification token and executable path.
 */
namespace ObleBex.Screens.Launch
{
	public class LaunchData
	{
		public string AppVerificationToken { get; set; }
		public string AppExePath { get; set; }
	}
}
