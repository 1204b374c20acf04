using System;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Represent a ALM Entity
    /// </summary>
    public class ApproverViewEntityItem : IApproverViewEntityItem, IDataModel
    {
        /// <summary>
        /// ALM Id for the ALM object
        /// </summary>
        public string AlmId { get; set; }

        /// <summary>
        /// The ALM Entity type of this object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Array of elements
        /// </summary>
        public string[] Elements { get; set; }

        /// <summary>
        /// Action Name
        /// </summary>
        public string UIActionName { get; set; }

    }
}
