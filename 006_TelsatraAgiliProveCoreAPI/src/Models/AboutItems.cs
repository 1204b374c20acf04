/*
 * Carries about-box data: a snap-in name plus two lists of name and value pairs, one for the core
 * and one for snap-ins.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class AboutItems
    {
        public string SnapInName { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them at once.
        /// </summary>
        public List<NameValue> MainItems { get; set; } = new List<NameValue>();

        public List<NameValue> SnapInItems { get; set; } = new List<NameValue>();

    }

    public class NameValue
    {
        public string Name { get; set; }

        public string Value { get; set; }


    }
}
