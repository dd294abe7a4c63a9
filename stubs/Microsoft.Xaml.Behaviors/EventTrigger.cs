// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): when the element raises the event named
// EventName, each action is invoked.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty(nameof(Actions))]
    public class EventTrigger
    {
        /// <summary>
        /// This stub sets no default, unlike the library's EventTrigger, which uses Loaded when
        /// EventName is not set.
        /// </summary>
        public string EventName { get; set; }

        public Collection<InvokeCommandAction> Actions { get; } = new Collection<InvokeCommandAction>();

        internal void Attach(FrameworkElement element)
        {
            foreach (var action in Actions)
            {
                BindingOperations.SetBinding(action, FrameworkElement.DataContextProperty,
                    new Binding(nameof(FrameworkElement.DataContext)) { Source = element });
            }

            var eventInfo = element.GetType().GetEvent(EventName);
            var onEvent = GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.Invoke();
            }
        }
    }
}
