/*
 * Pairs an action Name with its DisplayText.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class UIAction : IUIAction
    {
        public string DisplayText { get; set; }
        public string Name { get; set; }
    }
}
