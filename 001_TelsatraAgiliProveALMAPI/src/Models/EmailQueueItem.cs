/*
 * Describes one queued email about an ALM entity: when it was queued, the ALM URL, domain and
 * project, the sender, the title and message text, and which entity it concerns.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.EmailQueueService;
using System;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class EmailQueueItem : IEmailQueueItem
    {
        public DateTime QueueDate { get; set; }
        public string AlmUrl { get; set; }
        public string Domain { get; set; }
        public string Project { get; set; }
        public string From { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string EntityName { get; set; }
    }
}
