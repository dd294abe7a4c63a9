/*
 * Holds registry value names and a command-line flag, plus an extension method that checks whether
 * any object has usable text.
 */
namespace ObleBex.Global{
	public static class RegistryKeys{
		public static readonly string APP_KEY = "Dalnolin";
		public static readonly string INSTALLATION_FILE_PATH = "InstallationFilePath";
		public static readonly string APP_LOCALDATA_PATH = "App_LocalData_Path";
		public static readonly string PLUGINS_PATH = "PluginsPath";
		public static readonly string SKINS_PATH = "SkinsPath";
		public static readonly string INSTALLED_VERSION_NUMBER = "InstalledVersionNumber";
		public static readonly string INSTALLED_VERSION_GROUP = "InstalledVersionGroup";
		public static readonly string UNINSTALL_PARAM = "--uninstall";
		public static readonly string UNINSTALL_PARAM_KEY_NAME = "UninstallString";
		public static readonly string AMOUNT_OF_FILES = "AmountOfFiles";
		public static readonly string URL_PROTOCOL_VALUE = "dalnolin";

		/// <summary>
		/// Returns false for null, and also when ToString yields null, empty or whitespace text;
		/// for example 0 gives true because "0" is not blank, while "  " gives false.
		/// </summary>
		public static bool ExistsAndHasValue(this object obj)
		{
			if (obj == null)
				return false;

			if (string.IsNullOrWhiteSpace(obj.ToString()))
				return false;

			return true;
		}
	}
}
