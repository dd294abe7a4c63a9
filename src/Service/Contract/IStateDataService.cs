/*
 * Contract for holding one untyped state object, set then read back.
 */
namespace ObleBex.Service.Contract
{
    public interface IStateDataService
    {
        void SetStateData(object stateData);
        object GetStateData();
    }
}
