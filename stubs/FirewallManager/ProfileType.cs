// Plain stand-in for the FirewallManager library (Windows only): the network profiles a rule applies to.
namespace FirewallManager
{
    public enum ProfileType
    {
        All
    }
}
