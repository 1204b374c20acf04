/*
 * Reply to a ping, giving the server's time, URL, key and version, and an Excel protocol version
 * that defaults to 0.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
    public class PingResponse
    {
        public DateTime ServerTime { get; set; }
        public string ServerURL { get; set; }
        public string Key { get; set; }
        public string Version { get; set; }
        public int ExcelProtocolVersion { get; set; } = 0;
    }
}
