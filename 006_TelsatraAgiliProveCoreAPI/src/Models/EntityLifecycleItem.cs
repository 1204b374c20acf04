/*
 * Records one event in an entity's history, with its time, user, type and description, and renders
 * it as a single display line.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using System;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class EntityLifecycleItem : IEntityLifecycleItem
    {
        public DateTime Date { get; set; }
        public String User { get; set; }
        public String Type { get; set; }
        public String Description { get; set; }

        public override string ToString()
        {
            // ToLocalTime treats an Unspecified date as UTC, and the four parts are joined by " ||
            // ".
            return Date.ToLocalTime().ToString() + " || " + User + " || " + Type + " || " + Description;
        }
    }
}
