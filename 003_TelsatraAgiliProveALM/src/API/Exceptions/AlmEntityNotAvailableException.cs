/*
 * Exception raised when an ALM entity cannot be provided. It keeps the entity type and key and
 * builds its message from both, wrapping the underlying exception.
 */
using System;
using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.ALM.API.Exceptions
{
    public class AlmEntityNotAvailableException : NotFoundException
    {
        string entityType;
        string key;

        public AlmEntityNotAvailableException(string entityType, string key, Exception ex) : base("Alm Entity of Type<" + entityType + "> Id<" + key + ">", ex)
        {
            this.entityType = entityType;
            this.key = key;
        }
    }
}
