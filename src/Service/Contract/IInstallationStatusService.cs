/*
 * Contract reporting install state: whether the app was ever installed, its registry-held and
 * derived locations, and whether a version is outdated for a group.
 */
namespace ObleBex.Service.Contract
{
    public interface IInstallationStatusService
    {
        bool HasAppEverBeenInstalled();
        string GetInstallLocationRegValue();
        string GetAppLocalDataRegValue();
        string AppRootFolderLocation();
        string AppLauncherLocation();
        string AppExeFilePath();
        string AppPreferredLocalDataFolderLocation();
        bool IsOutdated(int version, string group);
    }
}
