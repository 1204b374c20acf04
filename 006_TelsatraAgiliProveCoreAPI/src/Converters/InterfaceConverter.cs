/*
 * Lets Json.NET fill a TInterface target by creating a new TConcrete through its parameterless
 * constructor.
 */
namespace Telsatra.AgiliProve.Core.API.Converters {
    using Newtonsoft.Json.Converters;

    public class InterfaceConverter<TInterface, TConcrete> : CustomCreationConverter<TInterface>
        where TConcrete : TInterface, new() {

        public override TInterface Create(System.Type objectType) {
            return new TConcrete();
        }
    }
}
