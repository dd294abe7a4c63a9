using ObleBex.Service.Contract;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace ObleBex.Service
{
    public class StateDataService : IStateDataService
    {
        private object _stateData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetStateData(object stateData)
        {
            _stateData = stateData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetStateData()
        {
            return _stateData;
        }
    }
}
