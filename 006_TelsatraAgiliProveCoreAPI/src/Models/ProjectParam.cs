/*
 * Defines one project parameter: a display label, a variable name, a ParamType, a default value, a
 * required flag, and two free-text fields.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class ProjectParam : Telsatra.AgiliProve.Core.API.Interfaces.DAL.IProjectParam
    {
        public string Label { get; set; }
        public string VarName { get; set; }
        public ParamType ParamType { get; set; }
        public string DefaultValue { get; set; }
        public bool Required { get; set; }
        public string AddlInfo { get; set; }
        public string Comment { get; set; }
    }
}
