/*
 * Holds the ALM OTA objects that one component session works on: a current component, step,
 * parameter and folder, each paired with a flag marking it as new, plus a matching stash set.
 * Callers select the component either by handing in an OTA object through AlmOtaSetup or by id
 * through AlmSetup, which loads it from the component factory on the helper's connection. The
 * getters then expose whatever is currently held. Assigning RulesetContext also caches that
 * context's Component ruleset entity alongside it.
 */
using System;

using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using log4net;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Newtonsoft.Json;
using System.Reflection.Emit;
using System.Runtime.Remoting.Lifetime;

using Telsatra.AgiliProve.Core.API.Factories;
using Newtonsoft.Json.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.Analyzer.Log;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging]
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        private AlmHelperCOM _almHelper = null;

        private IRulesetContext _rulesetContext = null;
        private IRulesetEntity componentRulesetEntity = null;

        /// <summary>
        /// Current selection, where a null component means none is held and IsComponentSelected
        /// reports false. AlmSetup sets isNewComponent when it gets no id and clears it when it
        /// gets one.
        /// </summary>
        private Component otaComponent = null;
        private bool isNewComponent = false;
        private ComponentStep otaComponentStep = null;
        private bool isNewComponentStep = false;
        private ComponentParam otaComponentParam = null;
        private bool isNewComponentParam = false;
        private ComponentFolder otaComponentFolder = null;
        private bool isNewComponentFolder = false;

        //stash

        private bool Stash_isNewComponentFolder = false;
        /// <summary>
        /// Stash copies mirror the selection fields above one for one, flags and objects alike.
        /// </summary>
        private bool Stash_isNewComponent = false;
        private bool Stash_isNewComponentStep = false;
        private bool Stash_isNewComponentParam = false;

        private ComponentFolder Stash_otaComponentFolder = null;
        private Component Stash_otaComponent = null;
        private ComponentStep Stash_otaComponentStep = null;
        private ComponentParam Stash_otaComponentParam = null;

        private IModelFactory<IComponentFolderItem> componentFolderItemFactory = null;
        private IModelFactory<IALMSchemaField> schemaFieldFactory = null;
        private IModelFactory<IComponentEntity> componentEntityFactory = null;
        private IModelFactory<IEntityField> entityFieldFactory = null;
        private IModelFactory<IResourceFolderItem> resourceFolderItemFactory = null;

        public IRulesetContext RulesetContext
        {
            get
            {
                return _rulesetContext;
            }
            set
            {
                _rulesetContext = value;
                // The Component ruleset entity is looked up once, on assignment. A null value is
                // stored on the line above and then throws here.
                componentRulesetEntity = value.GetRulesetEntity("Component");
            }
        }

        public AlmComponentData(AlmHelperCOM almHelper)
        {

            _logger.Trace($"<constructor>AlmComponentData::almHelper({Log4NetExtensions.LogParam(almHelper)})");

            _almHelper = almHelper;

            // Each factory builds the concrete API model behind its interface.
            componentFolderItemFactory = new ModelFactory<API.Models.ComponentFolderItem>();
            schemaFieldFactory = new ModelFactory<API.Models.ALMSchemaField>();
            componentEntityFactory = new ModelFactory<API.Models.ComponentEntity>();
            entityFieldFactory = new ModelFactory<API.Models.EntityField>();

        }

        public Component GetOtaComponent()
        {
            _logger.Trace($"GetOtaComponent::");
            return otaComponent;
        }

        public ComponentStep GetOtaComponentStep()
        {
        _logger.Trace($"GetOtaComponentStep::");
            return otaComponentStep;
        }

        public bool IsComponentSelected()
        {
            _logger.Trace($"IsComponentSelected::");

            if (otaComponent == null)
            {
                return false;
            }

            return true;
        }

        public ComponentParam GetOtaComponentParam()
        {
            _logger.Trace($"GetOtaComponentParam::");

            return otaComponentParam;
        }

        public ComponentFolder GetOtaComponentFolder()
        {
            _logger.Trace($"GetOtaComponentFolder::");
            return otaComponentFolder;
        }

        public IVirtualFieldSupport VirtualFieldSupport { get; set; }

        public string EntityType
        {
            get { return "Component"; }
        }

        public void AlmOtaSetup(Component otaComponent)
        {
            _logger.Trace($"AlmOtaSetup::otaComponent({Log4NetExtensions.LogParam(otaComponent)})");
            // Handing in an object marks the component as existing. Passing null leaves no
            // selection but still clears the flag.
            isNewComponent = false;
            this.otaComponent = otaComponent;
        }

        public void AlmOtaSetupComponentStep(ComponentStep otaComponentStep)
        {
            _logger.Trace($"AlmOtaSetupComponentStep::otaComponentStep({Log4NetExtensions.LogParam(otaComponentStep)})");
            // Only the step reference changes, and isNewComponentStep keeps its earlier value.
            this.otaComponentStep = otaComponentStep;
        }
        
        /// <summary>
        /// Reports whether a component with this id exists. The id must parse as a long, or
        /// long.Parse throws before any lookup happens. The factory item is cast to Component.
        /// </summary>
        public bool AlmEntityExists(string id)
        {
            _logger.Trace($"AlmEntityExists::id({Log4NetExtensions.LogParam(id)})");
            ComponentFactory componentFactory = (ComponentFactory)_almHelper.otaTDConn.ComponentFactory;
            Component test = (Component)componentFactory[long.Parse(id)];

            bool res = true;
            // Any exception while reading Name counts as absence, and the name itself is
            // discarded.
            try
            {
                String name = test.Name;
            } catch
            {
                res = false;
            }

            return res;
        }

        public void AlmSetup(string componentId, bool doRefresh = false)
        {
            _logger.Trace($"AlmSetup::componentId({Log4NetExtensions.LogParam(componentId)})  doRefresh({Log4NetExtensions.LogParam(doRefresh)})");
            // No id means a component yet to be created, so the held object is dropped and
            // IsComponentSelected turns false.
            if (String.IsNullOrEmpty(componentId))
            {
                isNewComponent = true;
                otaComponent = null;
                return;
            }

            isNewComponent = false;

            // The held component is reused when its ID, turned to a string, equals componentId
            // exactly. With ID 42 held, "42" reuses it, while "042" or " 42" triggers a fresh
            // lookup by the string id.
            if (
                otaComponent == null ||
                !otaComponent.ID.ToString().Equals(componentId)
            )
            {
                ComponentFactory componentFactory = _almHelper.otaTDConn.ComponentFactory;
                otaComponent = componentFactory[componentId];
            }

            // Refresh runs on the held object whether it was just fetched or reused.
            if (doRefresh)
                otaComponent.Refresh();

        }

    }
}
