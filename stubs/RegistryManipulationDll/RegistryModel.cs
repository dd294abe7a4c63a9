// Stand-in for Dalnolin.RegistryInteraction (not served): a registry value by its key's full path
// (hive first, as RegistryKey.ToString gives it); a switch is the key's "Enabled" value, else its default value.
namespace Dalnolin.RegistryInteraction.Models
{
    public class RegistryModel
    {
        public RegistryModel(string keyPath, bool isSwitch)
        {
            KeyPath = keyPath;
            ValueName = isSwitch ? "Enabled" : string.Empty;
        }

        public string KeyPath { get; }
        public string ValueName { get; }
    }
}
