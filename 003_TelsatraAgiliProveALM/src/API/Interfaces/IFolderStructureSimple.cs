/*
 * Header data for a folder structure: a read-only id plus name, description, and who created and
 * last modified it, and when.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IFolderStructureSimple
    {
        string Id { get; }
        string  Name { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedDate { get; set; }
        string LastModifiedBy { get; set; }
        DateTime LastModifiedDate { get; set; }
        string Description { get; set; }
    }
}
