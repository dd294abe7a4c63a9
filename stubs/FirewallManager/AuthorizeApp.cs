// Plain stand-in for the FirewallManager library (Windows only): an application allowed through the firewall.
namespace FirewallManager
{
    public class AuthorizeApp
    {
        public AuthorizeApp(string name, string processName, IpVersion ipVersion, Scope scope)
        {
            Name = name;
            ProcessName = processName;
            IpVersion = ipVersion;
            Scope = scope;
        }

        public string Name { get; }
        public string ProcessName { get; }
        public IpVersion IpVersion { get; }
        public Scope Scope { get; }
        public bool Enabled { get; set; }
    }
}
