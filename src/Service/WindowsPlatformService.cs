/*
 * Wraps Windows file system, dialog, registry and firewall calls behind one service. File helpers
 * either rethrow or swallow failures depending on their flags. Registry queries catch every
 * exception and fall back to false or Unknown. Firewall setup allows the running executable
 * through in both directions. It skips setup when a rule for that path already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using RegistryManipulationDll.Components;
using Dalnolin.RegistryInteraction.Models;
using ObleBex.Models;
using ObleBex.Dialogs;
using Drawing = System.Drawing;
using System.Linq;
using FirewallManager;
using Dalnolin.Log;

namespace ObleBex.Service
{
    public class WindowsPlatformService : Contract.IWindowsPlatformService
    {
        public bool IsNewFolder(string path)
        {
            var date = Directory.GetCreationTime(path);

            // Compares local calendar dates only, so a folder created at 23:59 yesterday is not
            // new.
            return (date.Date == DateTime.Now.Date);
        }

        public void RenameFile(string sourceLocation, string sourceName, string targetName, bool overwrite = true)
        {
            string currentPath = Path.Combine(sourceLocation, sourceName);
            string target = Path.Combine(sourceLocation, targetName);

            // With overwrite, the target is deleted first and a failed delete throws. Without it,
            // File.Move throws if the target exists.
            if (overwrite)
            {
                RemoveFile(target);
            }

            File.Move(currentPath, target);
        }

        public void CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself. Files are deleted before subfolders, and
        /// only UnauthorizedAccessException is skipped; any other exception stops the loop and
        /// reaches the caller.
        /// </summary>
        public void SoftRemoveAll(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            foreach (var file in dir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (UnauthorizedAccessException)
                {
                    // file is locked by another process... ignore
                }
            }
            foreach (var subDir in dir.GetDirectories())
            {
                try
                {
                    subDir.Delete(true);
                }
                catch (UnauthorizedAccessException)
                {
                    // file is locked by another process... ignore
                }
            }
        }

        public void RemoveFile(string path, bool ignoreError = false)
        {
            try
            {
                File.Delete(path);
            }
            catch
            {
                // With ignoreError set, every exception is swallowed, not just a missing file.
                if (!ignoreError)
                {
                    throw;
                }
            }
        }

        public void RemoveDirectory(string path, bool ignoreError = false)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch
            {
                if (!ignoreError)
                {
                    throw;
                }
            }
        }

        public string BrowseForDirectory()
        {
            string targetpath = null;

            using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderDialog.ShowNewFolderButton = true;

                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    targetpath = folderDialog.SelectedPath;
                }
            }

            // Null means the user cancelled the dialog.
            return targetpath;
        }

        public void ShowMessage(string message, string caption)
        {
            MessageBox.Show(message, caption);
        }

        /// <summary>
        /// Shows a modal dialog that blocks until closed; size defaults to 420 by 326.
        /// </summary>
        public void ShowCustomMessage(string title, string body, EmojiType emoji, bool closeEnabled = true, double width = 420, double height = 326)
        {
            var dialog = new GenericInfoDialog();

            dialog.Width = width;
            dialog.Height = height;

            dialog.Emoji = emoji;

            dialog.Title = title;
            dialog.Body = body;

            dialog.IsCloseEnabled = closeEnabled;

            dialog.ShowDialog();
        }

        public string[] GetCommandLineArguments()
        {
            return Environment.GetCommandLineArgs();
        }

        public string GetDesktopLocation()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public string GetProgramsDirectoryLocation()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        }

        public bool SetTLS()
        {
            try
            {
                using RegistryKey tlsClientKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client");

                object tlsEnabled = null;

                if (tlsClientKey != null)
                {
                    tlsEnabled = tlsClientKey.GetValue("Enabled");
                }

                // Writes only when the Enabled value exists and reads as false, e.g. DWORD 0. A
                // missing key or value, or one already 1, returns false with no change.
                if (tlsEnabled != null && Convert.ToBoolean(tlsEnabled) == false)
                {
                    RegistryModifier modifier = new RegistryModifier();

                    // The key's ToString gives its full name, including the HKEY_LOCAL_MACHINE
                    // root, which is passed on as the location to set to 1.
                    modifier.Set(1, new RegistryModel($"{tlsClientKey}", true), RegistryValueKind.DWord);

                    return true;
                }
            }
            catch
            {
            }


            return false;
        }


        public bool GetTLS()
        {
            try
            {
                using RegistryKey tlsClientKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client");

                object tlsEnabled = null;

                if (tlsClientKey != null)
                {
                    tlsEnabled = tlsClientKey.GetValue("Enabled");
                }

                // A missing key or Enabled value, or any exception, reads as false rather than as
                // the system default.
                if (tlsEnabled != null)
                {
                    return Convert.ToBoolean(tlsEnabled);
                }
            }
            catch
            {
            }

            return false;
        }


        public Contract.WindowsVersion GetWindowsVersion()
        {
            try
            {
                using RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

                if (localKey == null)
                {
                    return Contract.WindowsVersion.Unknown;
                }

                return ParseWinVersion(localKey.GetValue("ProductName"));
            }
            catch
            {
                return Contract.WindowsVersion.Unknown;
            }
        }

        private Contract.WindowsVersion ParseWinVersion(object registryValue)
        {
            if (registryValue == null)
            {
                return Contract.WindowsVersion.Unknown;
            }

            // A non-string ProductName throws here; GetWindowsVersion catches it and returns
            // Unknown.
            string win = (string)registryValue;

            if (string.IsNullOrWhiteSpace(win))
            {
                return Contract.WindowsVersion.Unknown;
            }

            // Checks are substring matches taken in order, so "Windows 8.1 Pro" matches the
            // Windows 8 case.
            if (win.Contains("Windows 10"))
            {
                return Contract.WindowsVersion.Win10;
            }

            if (win.Contains("Windows 8"))
            {
                return Contract.WindowsVersion.Win8;
            }

            if (win.Contains("Windows 7"))
            {
                return Contract.WindowsVersion.Win7;
            }

            if (win.Contains("Windows XP"))
            {
                return Contract.WindowsVersion.XP;
            }

            return Contract.WindowsVersion.Unknown;
        }

        public void AddFirewallRules()
        {
            try
            {
                FirewallCom firewallManager = new FirewallCom();

                GetCurrentExePath(out string processName, out string ruleName);

                CreateRules(firewallManager, processName, ruleName);

            }
            catch
            {
                // Any failure, including opening the firewall, is logged without details and not
                // rethrown.
                Logger.Error("error creating firewall rules for Dalnolin.");
            }
        }

        private static void CreateRules(FirewallCom firewallManager, string processName, string ruleName)
        {
            AuthorizeApp allowExe = new AuthorizeApp(ruleName, processName, IpVersion.Any, Scope.All)
            {
                Enabled = true,
            };

            Rule allowExeAllPortsIn = new Rule(ruleName, FirewallManager.Action.Allow, ProfileType.All, ProtocolPort.Any, "All", "*", "*")
            {
                ApplicationName = processName,
                Direction = Direction.In,
                Enabled = true,
            };

            Rule allowExeAllPortsOut = new Rule(ruleName, FirewallManager.Action.Allow, ProfileType.All, ProtocolPort.Any, "All", "*", "*")
            {
                ApplicationName = processName,
                Direction = Direction.Out,
                Enabled = true,
            };

            // Rules are added only if no existing rule has this exact executable path, so repeat
            // calls do not duplicate them. The inbound, outbound and authorization entries are
            // added together.
            if (!firewallManager.GetRules().Any(rule => rule.ApplicationName == processName))
            {
                firewallManager.AddRule(allowExeAllPortsIn);
                firewallManager.AddRule(allowExeAllPortsOut);
                firewallManager.AddAuthorizeApp(allowExe);
            }
        }

        private static void GetCurrentExePath(out string processName, out string ruleName)
        {
            processName = Process.GetCurrentProcess().MainModule.FileName;
            var fileInfo = new FileInfo(processName);
            // Every ".exe" occurrence is removed, case-sensitively, e.g. "C:\x\Foo.exe" gives rule
            // name "Foo Whitelist Network Rule".
            string filename = fileInfo.Name.Replace(".exe", "");

            ruleName = $"{filename} Whitelist Network Rule";
        }
    }
}
