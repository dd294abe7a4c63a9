/*
 * Maps string keys to view type names and drives navigation of a WPF Frame named RootFrame, found
 * in the main window's visual tree. Configure registers keys, and NavigateTo looks a key up,
 * builds the view by reflection from the executing assembly and hands it to the frame. The frame
 * is found on first use and then cached. Its Navigated event records the shown page's type name
 * and raises FrameNavigated. Keys must be configured before anything navigates to them, and the
 * main window must already hold the frame.
 */
using ObleBex.Service.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObleBex.Service
{
    public class FrameNavigationService : IFrameNavigationService
    {
        /// <summary>
        /// Cached on the first successful lookup; while it is null, each GetFrame call searches the
        /// visual tree again.
        /// </summary>
        private Frame rootFrame;
        /// <summary>
        /// Maps each key to the simple Name of a view type. Access is guarded by locking on this
        /// dictionary itself.
        /// </summary>
        readonly Dictionary<string, string> pagesByKey;
        readonly List<string> historic;
        /// <summary>
        /// Set only by the frame's Navigated handler, so it reflects what the frame actually shows
        /// rather than the last requested key.
        /// </summary>
        private string currentPageName;

        public FrameNavigationService()
        {
            pagesByKey = new Dictionary<string, string>();
            historic = new List<string>();
        }

        /// <summary>
        /// Holds the parameter of the last NavigateTo that changed pages; a repeated request for
        /// the page already shown leaves it untouched.
        /// </summary>
        public object Parameter { get; private set; }

        public event EventHandler<EventArgs> FrameNavigated;

        public void RemoveBackEntries(int count)
        {
            Frame frame = GetFrame();
            // Each call drops the newest journal entry, so a count of 2 removes the two most
            // recent back entries.
            for (int i = 0; i < count; i++)
            {
                frame.RemoveBackEntry();
            }
        }

        public void GoBack()
        {
            Frame frame = GetFrame();
            frame.GoBack();
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }
        public void NavigateTo(string pageKey, object parameter)
        {
            lock (pagesByKey)
            {
                if (!pagesByKey.ContainsKey(pageKey))
                {
                    throw new ArgumentException(string.Format("No such page: {0} ", pageKey), nameof(pageKey));
                }

                string newPageName = pagesByKey[pageKey];

                // Compares against the type name recorded on the last Navigated event, so
                // navigating to the page already shown does nothing, parameter and history
                // included.
                if (newPageName != currentPageName)
                {
                    Frame frame = GetFrame();
                    if (frame != null)
                    {
                        object nextPage = GetViewInstance(newPageName);

                        if (nextPage != null)
                        {
                            frame.Navigate(nextPage, parameter);
                        }
                        else
                        {
                            throw new ArgumentException("Could not create a view with name " + pagesByKey[pageKey] + ".");
                        }
                    }
                    // Also reached when no frame was found, so Parameter and history can record a
                    // navigation that did not happen on screen.
                    Parameter = parameter;
                    historic.Add(pageKey);
                }
            }
        }

        private static object GetViewInstance(string page)
        {
            // Matches by simple type name only. If two types in the assembly share that name,
            // SingleOrDefault throws; a type without a public parameterless constructor makes
            // CreateInstance throw.
            var screenType = Assembly.GetExecutingAssembly().GetTypes()
                .SingleOrDefault(a => a.Name.Equals(page));

            return screenType != null ? Activator.CreateInstance(screenType) : null;
        }

        public void Configure(string key, string pageType)
        {
            lock (pagesByKey)
            {
                // Registering a key again replaces its type name instead of throwing.
                if (pagesByKey.ContainsKey(key))
                {
                    pagesByKey[key] = pageType;
                }
                else
                {
                    pagesByKey.Add(key, pageType);
                }
            }
        }

        private Frame GetFrame()
        {
            if (rootFrame == null)
            {
                rootFrame = GetDescendantFromName(Application.Current.MainWindow, "RootFrame") as Frame;
                if (rootFrame != null)
                {
                    rootFrame.Navigated += RootFrame_Navigated;
                }
            }
            return rootFrame;
        }

        private void RootFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Content is the instance created by GetViewInstance, so its type name matches the
            // dictionary value that NavigateTo compares.
            currentPageName = e.Content.GetType().Name;
            FrameNavigated?.Invoke(this, new EventArgs());
        }

        private static FrameworkElement GetDescendantFromName(DependencyObject parent, string name)
        {

            // Searches depth-first: each child's Name is checked before its subtree is searched,
            // and children that are not FrameworkElements are skipped together with their
            // subtrees.
            var count = VisualTreeHelper.GetChildrenCount(parent);
            if (count < 1)
            {
                return null;
            }

            for (var i = 0; i < count; i++)
            {
                if (VisualTreeHelper.GetChild(parent, i) is FrameworkElement frameworkElement)
                {
                    if (frameworkElement.Name == name)
                    {
                        return frameworkElement;
                    }

                    frameworkElement = GetDescendantFromName(frameworkElement, name);
                    if (frameworkElement != null)
                    {
                        return frameworkElement;
                    }
                }
            }
            return null;
        }
    }
}
