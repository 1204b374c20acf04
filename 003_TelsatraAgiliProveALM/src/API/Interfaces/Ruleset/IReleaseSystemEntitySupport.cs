/*
 * Adds release data, release folder children, a release's cycles and EnterModule and ExitModule to
 * IALMSystemEntitySupport. Unlike its sibling interfaces, it does not extend
 * ISystemEntitySupportLockable.
 */
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IReleaseSystemEntitySupport : IALMSystemEntitySupport
    {
        IAlmReleaseData AlmReleaseData { get; }
        IReleaseTreeItems GetReleaseChildren(long releaseFolderId);
        List<ICycleItem> GetReleaseCycles(long releaseId);
        void EnterModule();
        void ExitModule();


    }
}
