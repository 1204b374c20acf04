/*
 * Describes one snap-in function by key, label, content URL, module name and message. SnapInInfo
 * is dynamic, so member access on it is resolved at runtime.
 */
namespace Telsatra.AgiliProve.Core.API.Models.SystemWeb
{
    public class SnapInFunctionInfo
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string ContentURL { get; set; }
        public string JSModuleName { get; set; }
        public string Message { get; set; }
        public dynamic SnapInInfo { get; set; }
    }
}
