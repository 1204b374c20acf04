/*
 * Bundles a project's parameter definitions with two name-to-value maps, one for project values
 * and one for template values.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class ProjectParamsAndValues
    {
        /// <summary>
        /// These get-only properties hand out the private collections themselves, so callers fill
        /// them in place and cannot swap them for other instances.
        /// </summary>
        public List<IProjectParam> ProjectParameters { get { return projectParams; } }
        public Dictionary<string, string> ProjectParameterValues { get { return projectValueDicts; } }
        public Dictionary<string, string> TemplateParameterValues { get { return templateValueDicts; } }

        //Keep seperate project vs template parameter handling.
        private List<IProjectParam> projectParams = new List<IProjectParam>();
        /// <summary>
        /// Uses the default string comparer, so keys are case-sensitive.
        /// </summary>
        private Dictionary<string, string> projectValueDicts = new Dictionary<string, string>();
        private Dictionary<string,string> templateValueDicts = new Dictionary<string, string>();
    }
}
