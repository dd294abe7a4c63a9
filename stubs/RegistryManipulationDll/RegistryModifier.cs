// Stand-in for RegistryManipulationDll (not served): writes a value to the registry key a RegistryModel names.
using Dalnolin.RegistryInteraction.Models;
using Microsoft.Win32;

namespace RegistryManipulationDll.Components
{
    public class RegistryModifier
    {
        public void Set(object value, RegistryModel model, RegistryValueKind kind)
        {
            Registry.SetValue(model.KeyPath, model.ValueName, value, kind);
        }
    }
}
