/*
 * Extension point exposing one untyped method that takes an object array and returns an object.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IDataExtension
    {
        object RunMethod(object[] parameters);
    }
}
