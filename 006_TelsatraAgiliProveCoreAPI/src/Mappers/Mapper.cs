/*
 * Copies one signature entity into another: entity type, fields, linked items, attachment metadata
 * and sub-entities, the last by recursing into new sub-entities that the target creates.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Mappers
{
    public class Mapper
    {
        public static void MapISignatureEntity(
           ISignatureEntity sourceEntity,
           ISignatureEntity targetEntity
           )
        {
            targetEntity.EntityType = sourceEntity.EntityType;

            // Source Fields must not be null; linked items, attachments and sub-entities are
            // optional. Items are added to what the target already holds.
            foreach (ISignatureField item in sourceEntity.Fields)
            {
                targetEntity.AddField(item.SystemName, item.UILabel, item.Value);
            }

            if (sourceEntity.LinkedItems != null)
            {
                foreach (ISignatureLinkedItem item in sourceEntity.LinkedItems)
                {
                    targetEntity.AddLinkedItem(item.LinkType, item.EntityId, item.Name);
                }
            }
            if (sourceEntity.Attachments != null)
            {
                foreach (ISignatureAttachment item in sourceEntity.Attachments)
                {
                    // The target creates the attachment from its name; only description, size and
                    // hash are then copied onto it.
                    ISignatureAttachment newAttach = targetEntity.AddAttachment(item.Name);
                    newAttach.Description = item.Description;
                    newAttach.FileSizeEx = item.FileSizeEx;
                    newAttach.FileHash = item.FileHash;
                }
            }
            if (sourceEntity.SubEntities != null)
            {
                foreach (ISignatureEntity item in sourceEntity.SubEntities)
                {
                    // The child is created by the target, filled by recursion to any depth, and
                    // then added to the target's SubEntities.
                    ISignatureEntity newSe = targetEntity.NewSubEntity();
                    MapISignatureEntity(item, newSe);
                    targetEntity.SubEntities.Add(newSe);
                }
            }
        }

    }
}
