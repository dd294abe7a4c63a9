/*
 * Carries the install folder path that the preparation screen reads from shared state data.
 */
namespace ObleBex.Screens.Preparation
{
    public class PreparationData
    {
        private string installLocation;

        public string InstallLocation
        {
            get => installLocation;
            set => installLocation = value;
        }
    }
}
