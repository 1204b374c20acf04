/*
 * Works with OTA extensions: lists a plug-in's extensions as short and long description objects,
 * registers an assembly, and resolves an extension type by name or by descriptor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IOtaExtensionUtil
    {
        List<CShortDescLongDescObject> GetListOfOtaExtensions(IPlugIn plugIn);
        bool registerAssembly(Assembly assembly);
        Type GetOtaExtensionType(string otaExtensionName);
        Type GetOtaExtensionType(CShortDescLongDescObject o);
    }

}
