/*
 * Holds one entity's signature data as lists of fields, sub-entities, linked items and
 * attachments, and writes all of it into a StringBuilder through AddHash. The Add methods create a
 * child object, append it to the matching list and return it so the caller can fill in more
 * values. AddHash writes the entity type, then asks each child to append itself, passing the same
 * exclude definition down so each child can skip itself. Fields, linked items and attachments are
 * sorted before appending, so the same data added in a different order produces the same text.
 * Sub-entities keep their list order and recurse through their own AddHash.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace BravoTia.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureEntity : ISignatureEntity
    {
        /// <summary>
        /// All four lists start empty rather than null, so the Add methods can append at once.
        /// </summary>
        public SignatureEntity()
        {
            Fields = new List<ISignatureField>();
            SubEntities = new List<ISignatureEntity>();
            LinkedItems = new List<ISignatureLinkedItem>();
            Attachments = new List<ISignatureAttachment>();
        }

        public string EntityType { get; set; }
        public List<ISignatureField> Fields { get; set; }
        public List<ISignatureEntity> SubEntities { get; set; }
        public List<ISignatureLinkedItem> LinkedItems { get; set; }
        public List<ISignatureAttachment> Attachments { get; set; }

        public ISignatureField AddField(string systemName, string uiLabel, string value)
        {
           SignatureField signatureField = new SignatureField() { SystemName = systemName, UILabel = uiLabel, Value = value };
           this.Fields.Add(signatureField);
            return signatureField;
        }

        public ISignatureLinkedItem AddLinkedItem(string linkType, string entityId, string name)
        {
            SignatureLinkedItem linkedItem = new SignatureLinkedItem() { EntityId = entityId, LinkType = linkType, Name = name };
            this.LinkedItems.Add(linkedItem);
            return linkedItem;
        }

        /// <summary>
        /// Only the name is set here; size, hash and description stay at their defaults until the
        /// caller sets them on the returned object.
        /// </summary>
        public ISignatureAttachment AddAttachment(string Name)
        {
            SignatureAttachment attachmentItem = new SignatureAttachment() { Name=Name };
            this.Attachments.Add(attachmentItem);
            return attachmentItem;
        }

        /// <summary>
        /// The new entity is returned but not added to SubEntities, so it contributes to AddHash
        /// only once the caller adds it to that list.
        /// </summary>
        public ISignatureEntity NewSubEntity()
        {
            return new SignatureEntity();
        }

        /// <summary>
        /// No separators are written between parts, so the text is one plain concatenation in a
        /// fixed order: type, fields, sub-entities, links, attachments.
        /// </summary>
        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            sb.Append(this.EntityType);
            // OrderBy is a stable sort, so two fields with the same SystemName keep their
            // insertion order.
            foreach (ISignatureField item in this.Fields.OrderBy(o => o.SystemName).ToList())
            {
                item.AddHash(sb, excludeDefinition);
            }
            if (this.SubEntities != null)
            {
                // Sub-entities are not sorted, so reordering them changes the appended text.
                foreach (ISignatureEntity item in this.SubEntities)
                {
                    item.AddHash(sb, excludeDefinition);
                }
            }

            if (this.LinkedItems != null)
            {
                // Sorting by LinkType and then by Name fixes the order; links that tie on both
                // keys keep their insertion order.
                foreach (ISignatureLinkedItem item in this.LinkedItems.OrderBy(o => o.LinkType).ThenBy(o => o.Name).ToList())
                {
                    item.AddHash(sb, excludeDefinition);
                }
            }

            if (this.Attachments != null)
            {
                foreach (ISignatureAttachment item in this.Attachments.OrderBy(o=>o.Name).ToList())
                {
                    item.AddHash(sb, excludeDefinition);
                }
            }
        }
    }
}
