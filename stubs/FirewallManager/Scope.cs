// Plain stand-in for the FirewallManager library (Windows only): the addresses an authorized app may reach.
namespace FirewallManager
{
    public enum Scope
    {
        All
    }
}
