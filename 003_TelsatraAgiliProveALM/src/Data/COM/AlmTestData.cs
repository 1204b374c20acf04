using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{

    [AnalyzeLogging]
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        #region Private Fields
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        private AlmHelperCOM _almHelper = null;

        private IRulesetContext _rulesetContext = null;
        /// <summary>
        /// Test ruleset
        /// </summary>
        private IRulesetEntity testRulesetEntity = null;

        /// <summary>
        /// TestFolder Field
        /// </summary>
        private TestFolder otaTestFolder = null;

        /// <summary>
        /// QC Test Object
        /// </summary>
        private Test otaTest = null;

        /// <summary>
        /// QC Design Step Object
        /// </summary>
        private DesignStep otaDesignStep = null;

        private TestConfig otaTestConfig = null;

        private TestParameter otaTestParameter = null;

        /// <summary>
        /// Store stash Qc otaTestFolder reference 
        /// </summary>
        private bool Stash_isNewTestFolder;

        /// <summary>
        /// Store stash Qc otaTest reference 
        /// </summary>
        private bool Stash_isNewTest;

        /// <summary>
        /// Store stash Qc otaDesignStep reference
        /// </summary>
        private bool Stash_isNewDesignStep;

        /// <summary>
        /// New Test Config
        /// </summary>
        private bool Stash_isNewTestConfig;

        /// <summary>
        /// New Test Parameter
        /// </summary>
        private bool Stash_isNewTestParam;

        /// <summary>
        /// New Test Folder
        /// </summary>
        private bool isNewTestFolder = false;

        /// <summary>
        /// The isNew flags are kept beside their matching OTA objects; any code that replaces an
        /// object should set its flag in the same step so the two stay consistent.
        /// </summary>
        private bool isNewTest = false;

        private bool isNewDesignStep = false;

        private bool isNewTestConfig = false;

        private bool isNewTestParam = false;

        #endregion
        #region Stash Api Data Stash Variable

        /// <summary>
        /// Reference of the TestFolder stored
        /// </summary>
        private TestFolder Stash_otaTestFolder;

        /// <summary>
        /// Each Stash_ field pairs with its current field and Stash_isNew flag, so a saved copy can
        /// restore both the object and whether it was new.
        /// </summary>
        private Test Stash_otaTest;

        private DesignStep Stash_otaDesignStep;

        private TestConfig Stash_otaTestConfig;

        private TestParameter Stash_otaTestParameter;
        private IModelFactory<ITestTreeItems> testTreeItemFactory = null;
        private IModelFactory<IALMSchemaField> schemaFieldFactory = null;
        private IModelFactory<ITestEntity> testEntityFactory = null;
        private IModelFactory<IEntityField> entityFieldFactory = null;
        private IModelFactory<ITestFolderItem> testPlanFolderItemFactory = null;
        #endregion
        #region public properties
        /// <summary>
        /// Setting this also resolves the "Test" ruleset entity, so the value must not be null;
        /// assigning null throws before the entity is refreshed, and the entity always matches the
        /// last context set.
        /// </summary>
        public IRulesetContext RulesetContext { get { return _rulesetContext; } set { _rulesetContext = value; testRulesetEntity = value.GetRulesetEntity("Test"); } }
        #endregion
        #region Public Methods

        /// <summary>
        /// Gets the TestFolder Object
        /// </summary>
        /// <returns>TestFolder</returns>
        public TestFolder GetOtaTestFolder()
        {
            Log4NetExtensions.Trace(_logger, "GetOtaTestFolder::");
            return otaTestFolder;
        }
        /// <summary>
        /// Gets the QC Test Object
        /// </summary>
        /// <returns>Test</returns>
        public Test GetOtaTest()
        {
            Log4NetExtensions.Trace(_logger, "GetOtaTest::");
            return otaTest;
        }

        /// <summary>
        /// Gets the QC Design Step Object
        /// </summary>
        /// <returns>DesignStep</returns>
        public DesignStep GetOtaDesignStep()
        {
            Log4NetExtensions.Trace(_logger, "GetOtaDesignStep::");
            return otaDesignStep;
        }

        /// <summary>
        /// Return if is selected a test
        /// </summary>
        /// <returns>True if a QC Test is present; False otherwise.</returns>
        public bool IsTestSelected()
        {
            Log4NetExtensions.Trace(_logger, "IsTestSelected::");
            // A test counts as selected only while the current OTA test reference is non-null; the
            // folder, step, config and parameter are not checked.
            return !(otaTest == null);
        }

        public IVirtualFieldSupport VirtualFieldSupport { get; set; }

        /// <summary>
        /// Fixed to "Test", the same name used to look up the ruleset entity in RulesetContext.
        /// </summary>
        public string EntityType { get { return "Test"; } }
        #endregion

        /// <summary>
        /// Create 
        /// </summary>
        public AlmTestData(AlmHelperCOM almHelper)
        {
            Log4NetExtensions.Trace(_logger, "<constructor>AlmTestData::almHelper(" + Log4NetExtensions.LogParam(almHelper) + ")");

            // The helper is stored as given, with no null check, so later server calls depend on
            // the caller passing a live one.
            _almHelper = almHelper;
            // Each factory is built for the concrete model that matches its interface, so the
            // models it creates can be used through that interface.
            testTreeItemFactory = new Telsatra.AgiliProve.Core.API.Factories.ModelFactory<Telsatra.AgiliProve.ALM.API.Models.TestTreeItems>();
            schemaFieldFactory = new Telsatra.AgiliProve.Core.API.Factories.ModelFactory<Telsatra.AgiliProve.ALM.API.Models.ALMSchemaField>();
            testEntityFactory = new Telsatra.AgiliProve.Core.API.Factories.ModelFactory<Telsatra.AgiliProve.ALM.API.Models.TestEntity>();
            entityFieldFactory = new Telsatra.AgiliProve.Core.API.Factories.ModelFactory<Telsatra.AgiliProve.ALM.API.Models.EntityField>();
            testPlanFolderItemFactory = new Telsatra.AgiliProve.Core.API.Factories.ModelFactory<Telsatra.AgiliProve.ALM.API.Models.TestFolderItem>();
        }
        public void AddReqCoverage(string id)
        {
            Log4NetExtensions.Trace(_logger, "AddReqCoverage::id(" + Log4NetExtensions.LogParam(id) + ")");

            // Uses the current test, so a test must be selected first (see IsTestSelected); with
            // none, this throws a null reference. The -4 and false are passed straight to the OTA
            // CoverRequirement call.
            otaTest.CoverRequirement(id, -4, false);
        }
    }
}
