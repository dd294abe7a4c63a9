/*
 * Contract for the app's Windows registry entries: named local values, a URL protocol, an
 * uninstall entry for a launcher path, and their removal; most reads return object.
 */
using Microsoft.Win32;

namespace ObleBex.Service.Contract
{
    public interface IAppRegistryService
    {
        bool AddLocalRegistry(string name, object value);
        object LocalRegistry(string name);
        object HasURLProtocol();
        bool AddUrlProtocol();
        object GetUninstallRegValue();
        void AddUninstallRegistry(string launcherPath);
        RegistryKey GetUninstallRegistryKey();
        void ClearAppRegistries();
    }
}
