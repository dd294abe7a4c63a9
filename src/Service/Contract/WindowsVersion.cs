/*
 * Windows releases the code tells apart; Unknown is first, so it is the default value.
 */
namespace ObleBex.Service.Contract
{
    public enum WindowsVersion
    {
        Unknown,
        XP,
        Win7,
        Win8,
        Win10
    }
}
