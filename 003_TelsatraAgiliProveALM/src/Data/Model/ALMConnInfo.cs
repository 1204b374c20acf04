/*
 * Plain mutable holder for one connection's session id, host, user, domain, project, client type
 * and last action, all as strings.
 */
namespace Telsatra.AgiliProve.ALM.Data.Model
{
    public class ALMConnInfo
    {
        public string ProjectSessionId { get; set; }

        public string HostName { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Project { get; set; }

        public string ClientType { get; set; }

        public string LastAction { get; set; }
    }
}
