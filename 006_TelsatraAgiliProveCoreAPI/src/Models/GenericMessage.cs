/*
 * Holds two free-text message strings and implements the generic message and data model
 * interfaces.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using System;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class GenericMessage : IGenericMessage, IDataModel
    {
        public String Message { get; set; }
        public String Message2 { get; set; }


    }
}
