/*
 * Supplies identifiers and hashes for diff items: new GUID strings, an upper-cased hash of built
 * text, and a UID taken from an element's uid attribute unless the shared ResetUID flag says to
 * keep the item's own UID.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Security.Cryptography;

namespace Telsatra.AgiliProve.Core.API.Helpers
{
    public static class DiffHelper
    {
        /// <summary>
        /// Process-wide static switch; while true, stored uid attributes are ignored everywhere.
        /// </summary>
        public static bool ResetUID = false;

        public static string NewUID()
        {
            return Guid.NewGuid().ToString();
        }

        public static string InitHash(StringBuilder sb)
        {
            return Cryptography.ComputeHash(sb.ToString()).ToUpper();
        }

        public static string GetUIDFromXml(
            XElement passEl,
            IDiff currentItem
            )
        {
            if (passEl.Attributes("uid").Count() >= 1 && !DiffHelper.ResetUID)
                return passEl.GetAttributeString("uid");
            return currentItem.UID;
        }
    }
}
