/*
 * Carries a named error with a message, details and optional extra messages, and lets it travel as
 * an exception. ErrorModelException takes an ErrorModel, uses its Message as the exception
 * message, and keeps the model itself for whoever catches it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
    public class ErrorModel
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public List<string> AdditionalMessages { get; set; }

        public ErrorModel(string name = "", string message = "", string details = "", List<string> additionalMessages = null)
        {
            Name = name;
            Message = message;
            Details = details;
            AdditionalMessages = additionalMessages;
        }
        /// <summary>
        /// The list is created on first use because the constructor leaves AdditionalMessages null
        /// when none are passed.
        /// </summary>
        public void AddMessage(string message)
        {
            if (AdditionalMessages == null)
            {
                AdditionalMessages = new List<string>();
            }
            AdditionalMessages.Add(message);
        }
    }
    [Serializable]
    public class ErrorModelException : Exception
    {
        public ErrorModelException() { }
        public ErrorModelException(string message) : base(message) { }
        public ErrorModelException(string message, Exception inner) : base(message, inner) { }
        protected ErrorModelException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// errorModel must not be null, since its Message is read in the base constructor call
        /// before the body runs.
        /// </summary>
        public ErrorModelException(ErrorModel errorModel) : base(errorModel.Message)
        {
            ErrorModel = errorModel;
        }
        public ErrorModel ErrorModel { get; set; }
    }
}
