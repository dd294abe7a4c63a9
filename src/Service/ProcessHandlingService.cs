/*
 * Starts, detects and exits processes for the app, and copies the running executable. App checks
 * and launches resolve the executable inside the installation root folder.
 */
using ObleBex.Global;
using ObleBex.Service.Contract;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ObleBex.Service
{
    public class ProcessHandlingService : IProcessHandlingService
    {
        private readonly IInstallationStatusService _installationStatus;

        public ProcessHandlingService(IInstallationStatusService installationStatus)
        {
            _installationStatus = installationStatus;
        }


        public void ExitApp()
        {
            Application.Current.Shutdown();
        }

        public void LaunchProgram(string path, string arguments)
        {
            Process.Start(path, arguments);
        }

        public bool IsExeRunning(string processName, string exePathSegment)
        {
            // A process counts only if its name matches and its executable path begins with
            // exePathSegment, so same-named programs elsewhere are ignored.
            return Process.GetProcessesByName(processName).FirstOrDefault(p => p.MainModule.FileName.StartsWith(exePathSegment)) != null;
        }

        public bool IsExeRunningMoreThanOneInstances(string processName)
        {
            // The calling process counts as one, so true means another instance is also running.
            int count = Process.GetProcessesByName(processName).Count();
            if (count > 1)
            {
                return true;
            }

            return false;
        }

        public void LaunchApp(string arguments)
        {
            var target = _installationStatus.AppRootFolderLocation();

            LaunchProgram(Path.Combine(target, Paths.AppExeName), arguments);
        }

        public bool IsAppRunning()
        {
            var target = _installationStatus.AppRootFolderLocation();

            // The name is taken without its extension because GetProcessesByName expects it that
            // way.
            return IsExeRunning(Path.GetFileNameWithoutExtension(Paths.AppExeName), target);
        }

        public void CopyCurrentExecutingAssembly(string targetPath)
        {
            string exeName = GetExecutingAssemblyName();
            // The copy keeps the running assembly's name, e.g. assembly "Foo" becomes
            // "<targetPath>\Foo.exe", and overwrites any file already there.
            string sourcePath = Path.Combine(targetPath, exeName);

            File.Copy(Assembly.GetExecutingAssembly().Location, sourcePath, true);
        }

        public string GetExecutingAssemblyName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name + ".exe";
        }
    }
}
