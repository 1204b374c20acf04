/*
 * Declares three exception types, each taking only a message, so callers can catch each case
 * separately by type.
 */
using System;

namespace BravoTia.AgiliProve.ExcelAddin
{
    public class InvalidAttachmentException: Exception
    {
        public InvalidAttachmentException(string message) : base(message)
        {
        }
    }

    public class DuplicateFieldException : Exception
    {
        public DuplicateFieldException(string message) : base(message)
        {
        }
    }

    public class SheetLabelFieldException : Exception
    {
        public SheetLabelFieldException(string message) : base(message)
        {
        }
    }
}
