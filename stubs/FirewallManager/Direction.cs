// Plain stand-in for the FirewallManager library (Windows only): the direction of the traffic a rule matches.
namespace FirewallManager
{
    public enum Direction
    {
        In, Out
    }
}
