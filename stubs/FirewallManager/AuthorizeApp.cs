// Plain stand-in for the FirewallManager library (Windows only): an application allowed through the firewall.
namespace FirewallManager
{
    public class AuthorizeApp
    {
        public AuthorizeApp(string name, string processName, IpVersion ipVersion, Scope scope)
        {
        }

        public bool Enabled { get; set; }
    }
}
