using ObleBex.Global;
using ObleBex.Service.Contract;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ObleBex.Service
{
    public class ProcessHandlingService : IProcessHandlingService
    {
        private readonly IInstallationStatusService _installationStatus;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessHandlingService(IInstallationStatusService installationStatus)
        {
            _installationStatus = installationStatus;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExitApp()
        {
            Application.Current.Shutdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LaunchProgram(string path, string arguments)
        {
            Process.Start(path, arguments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsExeRunning(string processName, string exePathSegment)
        {
            Process.GetProcessesByName(processName);

            return Process.GetProcessesByName(processName).FirstOrDefault(p => p.MainModule.FileName.StartsWith(exePathSegment)) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsExeRunningMoreThanOneInstances(string processName)
        {
            int count = Process.GetProcessesByName(processName).Count();
            if (count > 1)
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LaunchApp(string arguments)
        {
            var target = _installationStatus.AppRootFolderLocation();

            string appToCheckFor = Paths.AppExeName;

            LaunchProgram(Path.Combine(target, appToCheckFor), arguments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAppRunning()
        {
            var target = _installationStatus.AppRootFolderLocation();

            string exeName = Paths.AppExeName;

            return IsExeRunning(Path.GetFileNameWithoutExtension(exeName), target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyCurrentExecutingAssembly(string targetPath)
        {
            string exeName = GetExecutingAssemblyName();
            string sourcePath = Path.Combine(targetPath, exeName);

            File.Copy(Assembly.GetExecutingAssembly().Location, sourcePath, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetExecutingAssemblyName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name + ".exe";
        }
    }
}
