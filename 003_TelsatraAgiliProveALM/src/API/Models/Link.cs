/*
 * Describes a linked ALM entity by id, type and name, with a matching From_ set for the other end.
 * The parameterless constructor leaves all six null, and ToString shows only the first three,
 * joined by " :: ".
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using System;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class Link: ILink
    {
        public Link(string almId, string type, string name)
        {
            AlmId = almId;
            Type = type;
            Name = name;
        }

        public Link() { }

        public string AlmId { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }

        public string From_AlmId { get; set; }
        public string From_Type { get; set; }
        public string From_Name { get; set; }


        public override string ToString()
        {
            return AlmId + " :: " + Type + " :: " + Name;
        }

    }
}
