/*
 * Base for ruleset contributions that answers lookups from three protected lists, which a subclass
 * must fill. The getters hand back the same list instances, so changes made by a caller are seen
 * by every later call.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public abstract class AbstractRulesetContrib : IRulesetContrib
    {
        /// <summary>
        /// These fields stay null until a subclass sets them, and the filtering lookups below then
        /// throw.
        /// </summary>
        protected List<String> entityNames;

        protected List<EditorMenuContrib> editorFileMenuContribs;

        protected List<EditorSystemEntityContrib> editorSystemEntityContribs;

        public List<EditorMenuContrib> GetEditorFileMenuContribs()
        {
            return editorFileMenuContribs;
        }

        public List<EditorSystemEntityContrib> GetEditorSystemEntityContribs()
        {
            return editorSystemEntityContribs;
        }

        public List<EditorSystemEntityContrib> GetEditorSystemEntityContribs(string systemName)
        {
            // The match on EntityType is an exact, case-sensitive string comparison.
            return editorSystemEntityContribs.Where(m => m.EntityType.Equals(systemName)).ToList();
        }

        public EditorSystemEntityContrib GetEditorSystemEntityContrib(string systemName, string name)
        {
            // First throws InvalidOperationException when nothing matches; with duplicates it
            // returns the earliest one in list order.
            return editorSystemEntityContribs.Where(m => m.EntityType.Equals(systemName) && m.Name.Equals(name)).First();
        }

        public List<string> GetEntityNames()
        {
            return entityNames;
        }
    }
}
