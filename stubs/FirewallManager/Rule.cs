// Plain stand-in for the FirewallManager library (Windows only): a firewall rule.
namespace FirewallManager
{
    public class Rule
    {
        public Rule(string name, Action action, ProfileType profile, ProtocolPort protocolPort, string interfaceTypes, string localAddresses, string remoteAddresses)
        {
            Name = name;
            Action = action;
            Profile = profile;
            ProtocolPort = protocolPort;
            InterfaceTypes = interfaceTypes;
            LocalAddresses = localAddresses;
            RemoteAddresses = remoteAddresses;
        }

        public string Name { get; }
        public Action Action { get; }
        public ProfileType Profile { get; }
        public ProtocolPort ProtocolPort { get; }
        public string InterfaceTypes { get; }
        public string LocalAddresses { get; }
        public string RemoteAddresses { get; }
        public string ApplicationName { get; set; }
        public Direction Direction { get; set; }
        public bool Enabled { get; set; }
    }
}
