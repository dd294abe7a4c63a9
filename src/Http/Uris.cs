/*
 * Builds endpoint addresses from a current server base and a second base, both loaded from
 * settings. SetServerURI makes the second base current, which changes every endpoint except
 * PingURI, because each property rebuilds its string on every read.
 */
namespace ObleBex.Http{
	public static class Uris{

		public static string ServerURI = string.Empty;
		public static bool GUEST_MODE;
		private static string NewServerURI = string.Empty;
		public static string ConnectionGroupURI => $"{ServerURI}/connection/group";
		public static string PingURI => $"{NewServerURI}/ping";
		public static string PingOldServerURI => $"{ServerURI}/ping";
		public static string AppVerificationToken => $"{ServerURI}/installer/vertok";

		static Uris()
		{
			ServerURI = Properties.Settings.Default.ServerURI;
			NewServerURI = Properties.Settings.Default.NewServerURI;
		}

		public static void SetServerURI()
		{
			ServerURI = NewServerURI;
		}
	}
}
