/*
 * Kinds of host identifier: machine information, network interface, drive information, or NOP.
 */
namespace Telsatra.AgiliProve.Core.API.Models.License
{    
    public enum HostIdentifierType
    {
        MachineInfo, NetworkInterface, DriveInfo, NOP
    }
}
