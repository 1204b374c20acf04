/*
 * Plain implementation of the domain, project and type contract.
 */
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Security.Principal;

namespace Telsatra.AgiliProve.ALM.Data.Model.SApiHelper
{
    public class DomainProject : IDomainProject
    {
        public string Domain { get; set; }
        public string Project { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Domain A, Project B and Type T give "A / B -- Type&lt;T&gt;"; null values print as
        /// empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} / {1} -- Type<{2}>", Domain, Project, Type);
        }
    }
}
