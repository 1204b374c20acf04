namespace Telsatra.AgiliProve.Core.API.Models.License
{
    /// <summary>
    /// One identifier of the host a licence file is bound to.
    /// </summary>
    public class HostIdentifier
    {
        public HostIdentifierType Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Valid { get; set; }
    }
}
