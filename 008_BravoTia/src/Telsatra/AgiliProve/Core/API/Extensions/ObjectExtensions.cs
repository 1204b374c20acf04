/*
 * Builds a short log label for any field collection by reading Count at runtime.
 */
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;

namespace Telsatra.AgiliProve.Core.API.Extensions
{
    public static class ObjectExtensions
    {
        public static string LogFields(dynamic fields)
        {
            if (fields == null)
            {
                return "";
            }
            else
            {
                // If Count is missing or fails, an empty string is returned; three items give
                // "Fields(Count=3)".
                try
                {
                    return "Fields(Count=" + fields.Count.ToString() + ")";
                }
                catch 
                {
                    return "";
                }
            };
        }
    }
}
