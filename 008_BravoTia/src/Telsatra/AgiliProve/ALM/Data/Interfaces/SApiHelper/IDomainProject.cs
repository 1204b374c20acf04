/*
 * A data model contract that names a domain, a project and a type.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper
{
	public interface IDomainProject : IDataModel
	{
		string Domain { get; set; }
        string Project { get; set; }
        string Type { get; set; }
	}
}
