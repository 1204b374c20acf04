/*
 * Bundles the objects a ruleset script works with: one helper plus one object per ALM entity kind.
 * The constructor stores the system support and auto-log flag in internal fields, then passes
 * itself to each object, so all of them reach that support and flag through this shared instance.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public class AP_Global
    {
        internal IALMSystemSupport _ALMSystemSupport = null;
        /// <summary>
        /// When true, the helper objects write an "AL:" line through AP_Helper.LogData for each
        /// logged call.
        /// </summary>
        internal bool _autoLog = false;

        public AP_Global(IALMSystemSupport almSystemSupport, bool autoLog = false)
        {
            this._ALMSystemSupport = almSystemSupport;
            this._autoLog = autoLog;

            // The helper is built first; each later constructor receives this instance while the
            // properties assigned after it are still null.
            this.AP_Helper = new ScriptHelper(this);

            this.AP_Requirement = new ScriptRequirement(this);
            this.AP_Resource = new ScriptResource(this);
            this.AP_Component = new ScriptComponent(this);
            this.AP_Test = new ScriptTest(this);
            this.AP_TestSet = new ScriptTestSet(this);
            this.AP_Run = new ScriptRun(this);
            this.AP_Defect = new ScriptDefect(this);
        }

        public ScriptHelper AP_Helper { get; }
        public ScriptRequirement AP_Requirement { get; }
        public ScriptResource AP_Resource { get; }
        public ScriptComponent AP_Component { get; }
        public ScriptTest AP_Test { get; }
        public ScriptTestSet AP_TestSet { get; }
        public ScriptRun AP_Run { get; }
        public ScriptDefect AP_Defect { get; }
    }
}
