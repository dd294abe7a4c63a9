// Plain stand-in for the FirewallManager library over the Windows Firewall COM API, which exists only on
// Windows: the rules and authorized apps added are kept by this stand-in for the life of the process.
using System.Collections.Generic;

namespace FirewallManager
{
    public class FirewallCom
    {
        private static readonly List<Rule> Rules = new List<Rule>();
        private static readonly List<AuthorizeApp> AuthorizedApps = new List<AuthorizeApp>();

        public IEnumerable<Rule> GetRules()
        {
            lock (Rules)
            {
                return Rules.ToArray();
            }
        }

        public void AddRule(Rule rule)
        {
            lock (Rules)
            {
                Rules.Add(rule);
            }
        }

        public void AddAuthorizeApp(AuthorizeApp app)
        {
            lock (AuthorizedApps)
            {
                AuthorizedApps.Add(app);
            }
        }
    }
}
