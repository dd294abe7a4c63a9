/*
 * Stands in for frame navigation so a test can follow the installer page by page. NavigateTo
 * records each page key with the state data held at that moment, and Next hands those visits back
 * one at a time, in order. Both work on the visit list under a lock on that list, so the
 * installer's thread and the test's thread can meet: NavigateTo wakes a waiting test, and Next
 * blocks until a visit it has not yet returned exists.
 */
using ObleBex.Service.Contract;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ObleBex.Tests
{
    /// <summary>Records each page the installer goes to, with the state data it hands on</summary>
    public class RecordingNavigation : IFrameNavigationService
    {
        private readonly IStateDataService _stateDataService;
        private readonly List<(string Page, object State)> _visits = new List<(string, object)>();

        public RecordingNavigation(IStateDataService stateDataService)
        {
            _stateDataService = stateDataService;
        }

        public void NavigateTo(string pageKey)
        {
            lock (_visits)
            {
                // The state data is read inside the lock, when the page is entered.
                _visits.Add((pageKey, _stateDataService.GetStateData()));
                // Wakes every thread blocked in Next; each one checks the count again before it
                // returns.
                Monitor.PulseAll(_visits);
            }
        }

        /// <summary>Waits for the installer to go to its next page</summary>
        public (string Page, object State) Next()
        {
            lock (_visits)
            {
                // For example, after two visits have been returned, _seen is 2 and count is 3, so
                // Next waits for the third visit.
                int count = _seen + 1;
                while (_visits.Count < count)
                {
                    // Wait gives up the lock while it waits. It returns false only after 60
                    // seconds pass with no pulse.
                    if (!Monitor.Wait(_visits, TimeSpan.FromSeconds(60)))
                    {
                        throw new TimeoutException("The installer went to no page");
                    }
                }
                _seen = count;
                return _visits[count - 1];
            }
        }

        /// <summary>
        /// The number of visits Next has already returned, changed only under the lock on _visits.
        /// </summary>
        private int _seen;
    }
}
