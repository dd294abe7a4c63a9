/*
 * Contract for installing entries with progress and result callbacks, setting up the launcher, and
 * uninstalling a location with or without its config.
 */
using ObleBex.Screens.InstallUpdates;
using System;
using System.Collections.Generic;

namespace ObleBex.Service.Contract
{
    public interface IInstallerService
    {
        void Install(List<InstallInfo> installInfo, Action<int> onProgress, Action<InstallResult> onFinish);
        void SetupLauncher(string launcherpath);
        void Uninstall(string installLocation, bool deleteConfig);
    }
}
