/*
 * Reads and writes the application's Windows registry entries: a per-app key under HKLM\Software,
 * the app's entry under the machine Uninstall key, and a custom URL protocol key under
 * HKEY_CLASSES_ROOT. AddUrlProtocol reads the installation path back through LocalRegistry, so
 * that value must be stored with AddLocalRegistry first. Most methods log a registry failure and
 * rethrow it; ClearAppRegistries lets exceptions pass without logging.
 */
using ObleBex.Service.Contract;
using ObleBex.Global;
using Dalnolin.Log;
using Microsoft.Win32;
using System;
using System.IO;
using RegistryKeys = ObleBex.Global.RegistryKeys;

namespace ObleBex.Service
{
    public class AppRegistryService : IAppRegistryService
    {
        readonly IWindowsPlatformService _windowsPlatformService;

        public AppRegistryService(IWindowsPlatformService windowsPlatformService)
        {
            _windowsPlatformService = windowsPlatformService;
        }

        /// <summary>
        /// Stores the value under Software\APP_KEY, creating the app key on first use, and
        /// overwrites any value with the same name. It returns true on success; a failure is logged
        /// and rethrown, never returned as false.
        /// </summary>
        public bool AddLocalRegistry(string name, object value)
        {
            try
            {
                using RegistryKey software = Registry.LocalMachine.OpenSubKey("Software", true);
                using RegistryKey myKey = software.CreateSubKey(RegistryKeys.APP_KEY, true);
                myKey.SetValue(name, value);
                return true;
            }
            catch(Exception e)
            {
                Logger.Error("Error Adding Registry", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Opens the app key with CreateSubKey, so even a read creates the key when it is absent
        /// and needs write access to HKLM\Software. It returns null when the named value is not
        /// set, and callers such as RegistryPathExists treat null as "not stored yet".
        /// </summary>
        public object LocalRegistry(string name)
        {
            try
            {
                using RegistryKey software = Registry.LocalMachine.OpenSubKey("Software", true);
                using RegistryKey myKey = software.CreateSubKey(RegistryKeys.APP_KEY, true);
                return myKey.GetValue(name);
            }
            catch (Exception e)
            {
                Logger.Error("Error Reading Registry", e.Message);
                throw e;
            }
        }
        /// <summary>
        /// Returns the default value of the protocol's shell\open\command key, which is the command
        /// line written by AddUrlProtocol. It returns null when the protocol key is not registered.
        /// </summary>
        public object HasURLProtocol()
        {
            try
            {
                using (var regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default).OpenSubKey("jurojin\\shell\\open\\command"))
                {
                    if (regKey == null) return null;
                    return regKey.GetValue(string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error Reading Registry", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// The empty "URL Protocol" value marks the key as a URL protocol handler. The command key
        /// holds the executable path followed by %1, which Windows replaces with the full URL being
        /// opened.
        /// </summary>
        public bool AddUrlProtocol()
        {
            try
            {
                using RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("jurojin", true);
                regKey.SetValue("URL Protocol", string.Empty);
                using RegistryKey regKeyCommand = regKey.CreateSubKey("shell\\open\\command");
                // If INSTALLATION_FILE_PATH has not been stored, LocalRegistry returns null and
                // the ToString call throws, so the registration fails at this point.
                string installationFolder = LocalRegistry(RegistryKeys.INSTALLATION_FILE_PATH).ToString();
                // Path.Combine appends a subfolder to the installation path, and the executable
                // name and " %1" are then concatenated. For example, C:\Apps becomes
                // C:\Apps\<subfolder>\<command exe> %1.
                regKeyCommand.SetValue(string.Empty, Path.Combine(installationFolder, "Jurojin")+"\\JurojinCommand.exe %1");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error Adding Registry", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Walks Software, then Microsoft\Windows\CurrentVersion\Uninstall, then APP_KEY, and
        /// returns the stored uninstall command. It returns null when the app has no uninstall
        /// entry.
        /// </summary>
        public object GetUninstallRegValue()
        {
            try
            {
                RegistryKey myKey = Registry
                .LocalMachine.OpenSubKey("Software", true);
                myKey = myKey.OpenSubKey("Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                myKey = myKey.OpenSubKey(RegistryKeys.APP_KEY, true);
                if (myKey != null)
                    return myKey.GetValue(RegistryKeys.UNINSTALL_PARAM_KEY_NAME);
                return null;
            }
            catch (Exception e)
            {
                Logger.Error("Error Adding Uningstall Registry", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Creates or updates the app's entry in the machine Uninstall key by setting a display
        /// name, the uninstall command and an icon path.
        /// </summary>
        public void AddUninstallRegistry(string launcherPath)
        {
            try
            {
                using RegistryKey software = Registry.LocalMachine.OpenSubKey("Software");
                using RegistryKey uninstall = software.OpenSubKey("Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                using RegistryKey regKey = uninstall.CreateSubKey(RegistryKeys.APP_KEY, true);
                regKey.SetValue("DisplayName", "Jurojin");
                // The executable path is quoted so that a path with spaces stays one argument. For
                // example, C:\Program Files\App gives "C:\Program Files\App\<launcher exe>"
                // followed by UNINSTALL_PARAM.
                regKey.SetValue(RegistryKeys.UNINSTALL_PARAM_KEY_NAME, "\""+launcherPath +"\\"+ Paths.AppLauncherExeName+"\" "+RegistryKeys.UNINSTALL_PARAM);
                regKey.SetValue("DisplayIcon", launcherPath +"\\"+ Paths.AppLauncherExeName);
            }
            catch (Exception e)
            {
                Logger.Error("Error Adding uninstall Registry", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Returns the app's Uninstall key opened read-only, or null when that entry is absent. The
        /// caller owns the returned key and should dispose it.
        /// </summary>
        public RegistryKey GetUninstallRegistryKey()
        {
            try
            {
                return Registry.LocalMachine.OpenSubKey("Software").
                OpenSubKey("Microsoft\\Windows\\CurrentVersion\\Uninstall", false)
                .OpenSubKey(RegistryKeys.APP_KEY, false);
            }
            catch(Exception e)
            {
                Logger.Error("Error Adding uninstall Registry", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Deletes the app key under Software and then the app's Uninstall entry. DeleteSubKeyTree
        /// throws when a key is missing, and nothing here catches it, so a missing first key also
        /// prevents the second deletion.
        /// </summary>
        public void ClearAppRegistries()
        {
            RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
            reg.DeleteSubKeyTree(RegistryKeys.APP_KEY);
            reg.OpenSubKey("Microsoft\\Windows\\CurrentVersion\\Uninstall", true).DeleteSubKeyTree(RegistryKeys.APP_KEY);
        }

    }
}
