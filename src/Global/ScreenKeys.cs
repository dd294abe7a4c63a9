/*
 * String keys for the app's pages, held as static readonly fields rather than const, so other
 * assemblies read each value at run time instead of copying it in when they are compiled.
 */
namespace ObleBex.Global{
	public static class ScreenKeys{
		public static readonly string CHECKINGUPDATES_PAGE = "CheckingUpdates";
		public static readonly string DOWNLOAD_PAGE = "Download";
		public static readonly string DOWNLOADUPDATES_PAGE = "DownloadUpdates";
		public static readonly string INSTALLATION_PAGE = "Installation";
		public static readonly string LAUNCH_PAGE = "Launch";
		public static readonly string PATHINPUT_PAGE = "PathInput";
		public static readonly string PREPARATION_PAGE = "Preparation";
		public static readonly string VERIFICATION_PAGE = "Verification";
		public static readonly string FINISH_PAGE = "Finish";
		public static readonly string UNINSTALL_PAGE = "Uninstall";
	}
}
