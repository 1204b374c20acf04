/*
 * Holds the ALM domain and project that a connection targets.
 */
namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ConnectInfo
    {
        public string Domain { get; set; }
        public string Project { get; set; }
    }
}
