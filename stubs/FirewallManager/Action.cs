// Plain stand-in for the FirewallManager library (Windows only): what a rule does with the traffic.
namespace FirewallManager
{
    public enum Action
    {
        Allow
    }
}
