/*
 * Result of a UI action: its name, status, the calling action, a message, error text and details,
 * extra info, and a string parameter map.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class UIActionResponse : IUIActionResponse
    {
        public string Name { get; set; }
        public UIActionResponseType Status { get; set; }
        public string AddlInfo { get; set; }
        public string CalledByAction { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDetails { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public Dictionary<string,string> Parameters { get; set; }
    }
}
