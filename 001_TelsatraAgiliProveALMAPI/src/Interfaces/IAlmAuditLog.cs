/*
 * One audit log entry: action, description, a timestamp held as a string, the user, and the list
 * of field changes it recorded.
 */
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IAlmAuditLog
    {
        string  Action    { get; set; }
        string  Desc      { get; set; }
        string  Timestamp { get; set; }
        List<IAlmAuditProperty> Records { get; set; }
        string User { get; set; }
    }
}
