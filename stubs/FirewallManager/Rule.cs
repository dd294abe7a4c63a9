// Plain stand-in for the FirewallManager library (Windows only): a firewall rule; this stand-in keeps only
// what the installer reads back.
namespace FirewallManager
{
    public class Rule
    {
        public Rule(string name, Action action, ProfileType profile, ProtocolPort protocolPort, string interfaceTypes, string localAddresses, string remoteAddresses)
        {
        }

        public string ApplicationName { get; set; }
        public Direction Direction { get; set; }
        public bool Enabled { get; set; }
    }
}
