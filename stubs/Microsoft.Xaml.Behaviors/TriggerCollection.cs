// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): the triggers of one element; each trigger
// added is attached to that element.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public class TriggerCollection : Collection<EventTrigger>
    {
        private readonly FrameworkElement _element;

        public TriggerCollection(FrameworkElement element)
        {
            _element = element;
        }

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(_element);
        }
    }
}
