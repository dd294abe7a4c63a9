// Plain stand-in for the FirewallManager library (Windows only): the protocol a rule matches.
namespace FirewallManager
{
    public enum ProtocolPort
    {
        Any
    }
}
