/*
 * Contract for switching the shown page by its string key.
 */
namespace ObleBex.Service.Contract
{
    public interface IFrameNavigationService
    {
        void NavigateTo(string pageKey);
    }
}
