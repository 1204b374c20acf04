// Stand-in for the ALM client API (OTA): in this assembly the interfaces are defined, not embedded.
// The compiler hides interfaces marked [TypeIdentifier] in a referenced assembly (it takes them for
// embedded interop copies), so this parameter-shaped attribute takes the place of the framework's for
// the linked declarations and the interfaces stay visible to the projects that use them.
namespace System.Runtime.InteropServices
{
    [AttributeUsage(AttributeTargets.Interface)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute(bool definition = true) { }
    }
}
