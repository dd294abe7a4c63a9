// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): the Interaction.Triggers attached collection
// that the pages use, under the library's xmlns.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject element)
        {
            var triggers = (TriggerCollection)element.GetValue(TriggersProperty);
            if (triggers == null)
            {
                // The cast to FrameworkElement makes any other DependencyObject throw here, unlike
                // the library, which accepts any DependencyObject.
                triggers = new TriggerCollection((FrameworkElement)element);
                element.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
