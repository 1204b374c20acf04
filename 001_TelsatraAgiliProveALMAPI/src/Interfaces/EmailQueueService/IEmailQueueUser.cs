/*
 * Groups the queued notification items for one recipient, with a read-only Id, a status, the
 * user's id and full name, and the date they were sent.
 */
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.EmailQueueService
{
    public interface IEmailQueueUser
    {
        String                   Id        { get;            }
        String                   Status    { get; set;       }
        String                   UserId    { get; set;       }
        String                   UserFullName { get; set; }

        List<IEmailQueueItem>    EmailQueueItems    { get; set;       }
        DateTime                 SentDate  { get; set;       }
    }
}
