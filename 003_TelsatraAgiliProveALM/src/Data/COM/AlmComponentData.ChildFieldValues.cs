/*
 * Gathers the requested field values of ALM components and component folders under a folder.
 * Results go into a caller-supplied map keyed by object ID, with one field-name-to-string map per
 * object. Each method reads one level through a factory list, then recurses into subfolders, with
 * the depth argument limiting how far it goes.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Collects from the components directly in baseComponentFolder. A nonzero depth also
        /// recurses into its subfolders. For example, depth 1 reads this folder and its immediate
        /// subfolders, whose calls get depth 0 and stop.
        /// </summary>
        private void CollectChildComponentValues(Dictionary<string, Dictionary<string, string>> retVal, ComponentFolder baseComponentFolder, List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"CollectChildComponentValues::retVal({retVal.LogParam()})  baseComponentFolder({baseComponentFolder.LogParam()})  fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            ComponentFactory componentFactory = (ComponentFactory) baseComponentFolder.ComponentFactory;
            List list = componentFactory.NewList("");
            // The COM list is 1-based, so the index runs from 1 through Count inclusive.
            for(int i=1; i<= list.Count; i++)
            {
                Component co = (Component)list[i];
                // Reloads the component before its fields are read.
                co.Refresh();

                Dictionary<string, string> currentFieldValues = new Dictionary<string, string>();
                foreach(string fieldName in fieldNames)
                {
                    currentFieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(co[fieldName]));
                }
                // Dictionary.Add throws ArgumentException if this ID is already in retVal, or if
                // fieldNames repeats a name.
                retVal.Add(co.ID.ToString(), currentFieldValues);
            }

            // A negative depth only grows more negative with each level and never reaches zero, so
            // it walks the whole folder tree.
            if (depth > 0 || depth < 0)
            {
                ComponentFolderFactory componentFolderFactory = (ComponentFolderFactory)baseComponentFolder.ComponentFolderFactory;
                List cfList = componentFolderFactory.NewList("");
                for (int i = 1; i <= cfList.Count; i++)
                {
                    ComponentFolder cf = (ComponentFolder)cfList[i];
                    CollectChildComponentValues(retVal, cf, fieldNames, depth - 1);
                }
            }
        }


        /// <summary>
        /// Records the subfolders themselves rather than their components, so depth 0 still reads
        /// one level of immediate subfolders.
        /// </summary>
        private void CollectChildFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, ComponentFolder baseComponentFolder, List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"CollectChildFolderFieldValues::retVal({retVal.LogParam()})  baseComponentFolder({baseComponentFolder.LogParam()})  fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");
            
            ComponentFolderFactory componentFolderFactory = (ComponentFolderFactory)baseComponentFolder.ComponentFolderFactory;
            List list = componentFolderFactory.NewList("");
            for (int i = 1; i <= list.Count; i++)
            {
                ComponentFolder cf = (ComponentFolder)list[i];
                cf.Refresh();

                Dictionary<string, string> currentFieldValues = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    currentFieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(cf[fieldName]));
                }
                retVal.Add(cf.ID.ToString(), currentFieldValues);

                // Positive depth counts down per level. Negative depth is passed unchanged, so the
                // whole subtree is read.
                if (depth > 0)
                {
                    CollectChildFolderFieldValues(retVal, cf, fieldNames, depth-1);
                } else if (depth < 0 && list != null)
                {
                    CollectChildFolderFieldValues(retVal, cf, fieldNames, depth);
                }
            }
        }
    }
}
