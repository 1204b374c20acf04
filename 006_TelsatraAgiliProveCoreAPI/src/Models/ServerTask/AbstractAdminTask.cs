/*
 * Base class for server admin tasks. Subclasses supply the name, initialization, execution,
 * verification and deletion, while this class keeps a list of TaskParam objects and a
 * name-to-parameter map over that list. SetValue, GetValue, AddParam and GetParam each build the
 * map from Params on first use, and AddParam then adds to both the list and the map. AddAudit
 * writes a task-complete audit record through the audit service. IsUsable returns true unless a
 * subclass overrides it.
 */
using Telsatra.AgiliProve.Core.API.Enums.ServerTask;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL.Services;
using Telsatra.AgiliProve.Core.API.Interfaces.ServerTask;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Models.ServerTask
{
    public abstract class AbstractAdminTask : ITaskInfo
    {
        /// <summary>
        /// The map is built from this list once, on the first accessor call. Later edits to the
        /// list, or a new list assigned here, do not reach the map, whereas AddParam updates both.
        /// </summary>
        public List<TaskParam> Params { get; set; } = new List<TaskParam>();
        public string UIModule { get; set; } = "";
        public string UIModuleUrl { get; set; } = "";

        public string ExternalProcessID { get; set; } = "";

        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Null until one of the accessors below first needs it.
        /// </summary>
        private Dictionary<string, TaskParam> dictParams;

        public abstract string Name { get; }
        public abstract bool ExternalExecute { get; set; }
        public abstract void Initialize();
        public abstract void Execute(ITaskEntity taskEntity);
        public abstract TaskVerifyReturn Verify(ITaskEntity taskEntity);
        public abstract void Delete(ITaskEntity taskEntity);

        /// <summary>
        /// Two params with the same Name make Dictionary.Add throw ArgumentException, and a null
        /// Name throws ArgumentNullException.
        /// </summary>
        private void initDictionary()
        {
            dictParams = new Dictionary<string, TaskParam>();
            foreach (TaskParam tp in this.Params)
            {
                dictParams.Add(tp.Name, tp);
            }
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException. The map holds the same TaskParam objects as
        /// Params, so the list entry sees the new value too.
        /// </summary>
        public void SetValue(string name, string value)
        {
            if (dictParams == null)
            {
                initDictionary();
            }

            dictParams[name].Value = value;
        }

        /// <summary>
        /// Uses the same lookup as SetValue, so an unknown name throws KeyNotFoundException.
        /// </summary>
        public string GetValue(string name)
        {
            if (dictParams == null)
            {
                initDictionary();
            }

            return dictParams[name].Value;
        }

        /// <summary>
        /// The duplicate check runs before anything is added, so a repeated name leaves both
        /// collections unchanged. For example, adding "Path" twice throws with the message
        /// "&lt;task Name&gt; already has a parameter named 'Path'".
        /// </summary>
        protected void AddParam(TaskParam tp)
        {
            if (dictParams == null)
            {
                initDictionary();
            }

            if (dictParams.ContainsKey(tp.Name))
            {
                throw new Exception(this.Name + " already has a parameter named '" + tp.Name + "'");
            }

            this.Params.Add(tp);
            dictParams.Add(tp.Name, tp);
        }

        protected TaskParam GetParam(string name)
        {
            // Like the other accessors this builds the map on first use.
            if (dictParams == null)
            {
                initDictionary();
            }

            // Returns the stored object itself, so changes made to it also show in Params.
            return dictParams[name];
        }
        
        /// <summary>
        /// Passes the task owner and TaskComplete to NewAuditRecord, then sets the entity type, the
        /// data string and the object Id before Upsert stores the record. For example, a task of
        /// Type "Backup" with AddlInfo "nightly" gives the data "Backup :: nightly".
        /// </summary>
        public void AddAudit(IAgiliProveDALServiceFactory agiliProveServiceFactory, ITaskEntity taskEntity)
        {
            IAuditService auditService = agiliProveServiceFactory.GetAuditService();
            IAudit audit = auditService.NewAuditRecord(taskEntity.Owner, AuditAction.TaskComplete);
            audit.Type = AuditEntityType.ServerTask;
            audit.AuditData = taskEntity.Type + " :: " + taskEntity.AddlInfo;
            audit.ObjectUpdated = taskEntity.Id;
            auditService.Upsert(audit);
        }

        /// <summary>
        /// Virtual hook. The base returns true for every task.
        /// </summary>
        public virtual bool IsUsable()
        {
            return true;
        }
    }

}
