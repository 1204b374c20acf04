/*
 * One queued notification: when it was queued, which ALM server, domain and project it concerns,
 * sender, title, message, and the entity type, id and name involved.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.EmailQueueService
{
    public interface IEmailQueueItem
    {
        DateTime QueueDate { get; set; }
        string   AlmUrl    { get; set; }
        string   Domain    { get; set; }
        string   Project   { get; set; }
        string   From      { get; set; }
        string   Title     { get; set; }
        string   Message   { get; set; }
        string EntityType  { get; set; }
        string EntityId    { get; set; }
        string EntityName  { get; set; }
    }
}
