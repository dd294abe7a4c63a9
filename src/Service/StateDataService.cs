/*
 * Keeps one untyped object in memory; each SetStateData replaces it, and GetStateData returns null
 * until the first set.
 */
using ObleBex.Service.Contract;

namespace ObleBex.Service
{
    public class StateDataService : IStateDataService
    {
        private object _stateData;

        public void SetStateData(object stateData)
        {
            _stateData = stateData;
        }

        public object GetStateData()
        {
            return _stateData;
        }
    }
}
