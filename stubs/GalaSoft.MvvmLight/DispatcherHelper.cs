// Stand-in for MvvmLight's DispatcherHelper (MvvmLightLibs is not served): Initialize keeps the calling
// thread's dispatcher; actions from other threads are queued on it. Before Initialize there is no UI
// thread to go to, and the action runs where it is called.
using System;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }
    }
}
