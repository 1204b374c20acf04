/*
 * Creates fresh instances of a data model type through reflection, calling its public
 * parameterless constructor on each GetNew call.
 */
using System;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;

namespace Telsatra.AgiliProve.Core.API.Factories
{
    public class ModelFactory<T> : IModelFactory<T> where T : IDataModel
    {
        public T GetNew()
        {
            return (T)Activator.CreateInstance(typeof(T));
        }
    }
}
