/*
 * Saves and restores one snapshot of this object's working state: five new-entity flags and five
 * current objects (test folder, test, design step, test config, test parameter). StashState copies
 * each live field into its matching Stash_ field, and RecoverStash copies them back. Only one
 * snapshot is kept, so calling StashState again overwrites the previous one.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        #region Operation

        /// <summary>
        /// Salva lo stato corrente in una memoria temporanea
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");
            // Flags and objects are stashed together so that each flag stays paired with the
            // object it describes.
            Stash_isNewTestFolder = isNewTestFolder;
            Stash_isNewTest = isNewTest;
            Stash_isNewDesignStep = isNewDesignStep;
            Stash_isNewTestConfig = isNewTestConfig;
            Stash_isNewTestParam = isNewTestParam;

            Stash_otaTestFolder = otaTestFolder;
            Stash_otaTest = otaTest;
            Stash_otaDesignStep = otaDesignStep;
            Stash_otaTestConfig = otaTestConfig;
            Stash_otaTestParameter = otaTestParameter;
        }

        /// <summary>
        /// Recupera lo stato precedentemente salvato
        /// </summary>
        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            // The stash is not cleared after recovery, so repeated calls restore the same
            // snapshot.
            isNewTestFolder = Stash_isNewTestFolder;
            isNewTest = Stash_isNewTest;
            isNewDesignStep = Stash_isNewDesignStep;
            isNewTestConfig = Stash_isNewTestConfig;
            isNewTestParam = Stash_isNewTestParam;

            otaTestFolder = Stash_otaTestFolder;
            otaTest = Stash_otaTest;
            otaDesignStep = Stash_otaDesignStep;
            otaTestConfig = Stash_otaTestConfig;
            otaTestParameter = Stash_otaTestParameter;
        }

        #endregion
    }
}
