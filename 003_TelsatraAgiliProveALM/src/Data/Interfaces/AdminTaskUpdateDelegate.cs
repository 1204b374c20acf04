/*
 * Declares a callback taking one string, passed to the project-creation calls.
 */
namespace Telsatra.AgiliProve.ALM.Data.Interfaces
{
   public delegate void AdminTaskUpdateDelegate(string data);
}
