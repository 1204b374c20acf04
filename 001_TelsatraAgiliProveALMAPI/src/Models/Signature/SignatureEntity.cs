/*
 * Models an entity's signable content as a tree of fields, linked items, attachments and
 * sub-entities, and turns it into one string through AddHash. Fields, links and attachments are
 * sorted first, so the text does not depend on the order they were added, while sub-entities keep
 * their list order. Each child applies the same exclude definition to drop whatever it names. The
 * Add methods create a child and store it, but NewSubEntity only creates one, so the caller must
 * add it to SubEntities.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureEntity : ISignatureEntity
    {
        /// <summary>
        /// Every list starts empty so the Add methods can append without null checks.
        /// </summary>
        public SignatureEntity()
        {
            Fields = new List<ISignatureField>();
            SubEntities = new List<ISignatureEntity>();
            LinkedItems = new List<ISignatureLinkedItem>();
            Attachments = new List<ISignatureAttachment>();
        }
        #region Implementation of ISignatureEntity
        public string EntityType { get; set; }
        public List<ISignatureField> Fields { get; set; }
        public List<ISignatureEntity> SubEntities { get; set; }
        public List<ISignatureLinkedItem> LinkedItems { get; set; }
        public List<ISignatureAttachment> Attachments { get; set; }
        public ISignatureField AddField(string systemName, string uiLabel, string value)
        {
            var field = new SignatureField()
            {
                SystemName = systemName,
                UILabel = uiLabel,
                Value = value
            };
            Fields.Add(field);
            return field;
        }
        public ISignatureLinkedItem AddLinkedItem(string linkType, string entityId, string name)
        {
            var linked = new SignatureLinkedItem()
            {
                EntityId = entityId,
                LinkType = linkType,
                Name = name
            };
            LinkedItems.Add(linked);
            return linked;
        }
        /// <summary>
        /// Only Name is set. FileSizeEx stays 0 and the hash and description stay null until the
        /// caller fills them on the returned object, which must happen before AddHash runs.
        /// </summary>
        public ISignatureAttachment AddAttachment(string Name)
        {
            var att = new SignatureAttachment()
            {
                Name = Name
            };
            Attachments.Add(att);
            return att;
        }

        public ISignatureEntity NewSubEntity()
        {
            return new SignatureEntity();
        }

        /// <summary>
        /// The entity type is written first and is never excluded. Fields is read without a null
        /// check, unlike the other lists, so it must not be set to null. Example: a Req entity
        /// whose fields RQ_NAME and RQ_ID were added in that order appends "Req", then RQ_ID's
        /// text, then RQ_NAME's.
        /// </summary>
        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            sb.Append(EntityType);
            // Sort fields by SystemName
            foreach (var field in Fields.OrderBy(o => o.SystemName).ToList())
            {
                field.AddHash(sb, excludeDefinition);
            }
            if (SubEntities != null)
            {
                // Sub-entities are not sorted, so reordering them changes the hash text.
                foreach (var subEntity in SubEntities)
                {
                    subEntity.AddHash(sb, excludeDefinition);
                }
            }
            // Ties on LinkType are broken by Name, and items equal on both keep their insertion
            // order because OrderBy is stable.
            if (LinkedItems != null)
            {
                // Sort Linked Items by LinkType and Name
                foreach (var linked in LinkedItems.OrderBy(o => o.LinkType).ThenBy(o => o.Name).ToList())
                {
                    linked.AddHash(sb, excludeDefinition);
                }
            }
            if (Attachments != null)
            {
                // Sort Attachments by Name
                foreach (var attachment in Attachments.OrderBy(o => o.Name).ToList())
                {
                    attachment.AddHash(sb, excludeDefinition);
                }
            }
        }
        #endregion
    }
}
