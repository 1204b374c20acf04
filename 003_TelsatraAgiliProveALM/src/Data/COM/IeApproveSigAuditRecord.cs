/*
 * Describes one signature audit record as a flat set of read-write properties; every field is a
 * string except the integer action identifier.
 */
namespace Telsatra.AgiliProve.ALM.Data.COM
{
   public interface IeApproveSigAuditRecord
   {
      int AU_ACTION_ID { get; set; }
      string UserId { get; set; }
      /// <summary>
      /// The timestamp is kept as text, not as a DateTime value.
      /// </summary>
      string DateTime { get; set; }
      string AlmId { get; set; }
      string AlmType { get; set; }
      string UserFullName { get; set; }
      string DescriptionFields { get; set; }
      string Meaning { get; set; }
      string Reason { get; set; }
      string Url { get; set; }
      string Domain { get; set; }
      string Project { get; set; }
      string LegacySig { get; set; }
   }
}
