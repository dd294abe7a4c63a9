// Plain stand-in for the FirewallManager library (Windows only): the IP versions an authorized app may use.
namespace FirewallManager
{
    public enum IpVersion
    {
        Any
    }
}
