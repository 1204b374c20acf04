/*
 * Data for the details message box: a message, its details, and extra information the user can
 * reveal.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.Core.API.Models.UI
{
    public class DetailsMessageBoxModel : IDetailsMessageBoxModel
    {
        public string Message { get; set; }
        public string Details { get; set; }
        public string AddlInfo { get; set; }

    }
}
