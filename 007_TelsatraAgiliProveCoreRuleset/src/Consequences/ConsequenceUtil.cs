/*
 * Keeps a registry of consequence types found by reflection and turns it into pick lists, new
 * instances and an ordered run. ResetLists or registerAssembly must fill it before any lookup.
 * AvailableConsequences is what lists and lookups see, while PlugInConsequences remembers every
 * type registered from a plug-in file so it can be shown or hidden by file name without a new
 * scan. A type is recorded when it implements IConsequence and has a public SHORT_DESC field.
 * Loaded consequences go through RunCsqs, where every PreCommit must succeed before any Commit
 * starts.
 */
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using System.Diagnostics.CodeAnalysis;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    [ExcludeFromCodeCoverage]
    public class ConsequenceUtil : IConsequenceUtil
    {
        /// <summary>
        /// The loops below cast every entry to ConsequenceTypeInfo, so only that class may be
        /// stored here.
        /// </summary>
        private List<IConsequenceTypeInfo> AvailableConsequences = new List<IConsequenceTypeInfo>();
        /// <summary>
        /// Filled only by registerAssembly and never cleared, so it survives ResetLists.
        /// </summary>
        private List<IConsequenceTypeInfo> PlugInConsequences = new List<IConsequenceTypeInfo>();

        /// <summary>
        /// Clears the list of available types and fills it again.
        /// </summary>
        public void ResetLists(List<Assembly> addlAssemblies, IPlugInManager plugInManager)
        {
            // Only AvailableConsequences is cleared, so entries added earlier by registerAssembly
            // or MakeAvailable drop out of lookups while PlugInConsequences still holds them.
            AvailableConsequences.Clear();
            //This assembly
            Assembly baseAssembly = Assembly.GetExecutingAssembly();

            //Inject assemblies loaded in memory during start process
            LoadFromAssembly(baseAssembly);
            if (addlAssemblies != null && addlAssemblies.Count > 0)
            {
                foreach (Assembly asm in addlAssemblies)
                {
                    LoadFromAssembly(asm);
                }
            }

            // A plug-in adds its type infos only when a loaded, non-dynamic assembly has a
            // Location equal to PlugInPath and DLLName joined as plain text, so the two must match
            // character for character; dynamic assemblies are skipped because their Location
            // cannot be read.
            if (plugInManager != null)
            {
                //Inject assemblies loaded from file during start process => PlugInManager.AllPlugInsDictionary
                foreach (IPlugIn tmp in plugInManager.AllPlugInsDictionary.Values)
                {
                    //ensure plugin dll is loaded
                    if (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => !m.IsDynamic && m.Location.Equals(plugInManager.PlugInPath + tmp.DLLName)) != null)
                    {
                        AvailableConsequences.AddRange(tmp.GetConsequenceTypeInfos());
                    }
                }
            }
        }

        /// <summary>
        /// Records each type that implements IConsequence and exposes SHORT_DESC; other types are
        /// skipped. Entries from here get the text Not Implemented for version and plug-in.
        /// </summary>
        private void LoadFromAssembly(Assembly asm)
        {
            foreach (Type t in asm.GetTypes())
            {
                if (typeof(IConsequence).IsAssignableFrom(t))
                {
                    ConsequenceTypeInfo cti = new ConsequenceTypeInfo();
                    cti.VERSION = "Not Implemented";
                    cti.plugIn = "Not Implemented";
                    FieldInfo fi = t.GetField("SHORT_DESC");
                    if (fi != null)
                    {
                        cti.SHORT_DESC = (string)fi.GetValue(null);
                        cti.t = t;

                        fi = t.GetField("LONG_DESC");
                        if (fi != null)
                        {
                            cti.LONG_DESC = (string)fi.GetValue(null);
                        }

                        // Only the presence of an OBSOLETE field counts; its value is never read.
                        if (t.GetField("OBSOLETE") != null)
                        {
                            cti.OBSOLETE = true;
                        }

                        //Check for IsModuleEnabled(..) method
                        MethodInfo mi = t.GetMethod("IsModuleEnabled");
                        // Falls back to the lower-case spelling; with neither present mi stays
                        // null.
                        if (mi == null)
                        {
                            mi = t.GetMethod("isModuleEnabled");
                        }
                        cti.mi = mi;

                        AvailableConsequences.Add(cti);
                    }
                }
            }
        }

        /*
         * GetListOfConsequences(..)
         * Get consequences for IsModuleEnabled modules from all loaded assemblies and plug-ins.
         * Params:
         *  - systemName: SystemType
         *  - entityType: (FORM_TYPE_RULESET_ENTITY | CONTEXT_RULESET_ENTITY | GRID_TYPE_RULESET_ENTITY | EMBEDDED_TYPE_RULESET_ENTITY | LISTMULTI_TYPE_RULESET_ENTITY | BROWSER_TYPE_RULESET_ENTITY)
         * Returns:
         *  - List<CShortDescLongDescObject> => list of consequence enable for SystemType
         */
        public List<CShortDescLongDescObject> GetListOfConsequences(string systemName, string entityType)
        {
            List<CShortDescLongDescObject> lstReturnValue = new List<CShortDescLongDescObject>();
            foreach (ConsequenceTypeInfo cti in AvailableConsequences)
            {
                // && binds tighter than ||, so an obsolete type is listed only while Shift and
                // Control are both held when this runs; with Shift alone the right side is false
                // and the type is left out.
                if (cti.OBSOLETE == false || (Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    // The filter is invoked as a static method with (systemName, entityType) and
                    // its result cast to bool; the filters shown return false for
                    // CONTEXT_RULESET_ENTITY, so those types drop out there.
                    if (cti.mi == null)
                    {
                        lstReturnValue.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
                    }
                    else if ((bool)cti.mi.Invoke(null, new object[] { systemName, entityType }))
                    {
                        lstReturnValue.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
                    }
                }
            }
            return lstReturnValue;
        }

        public List<CShortDescLongDescObject> GetListOfConsequences(IPlugIn plugIn)
        {
            List<CShortDescLongDescObject> lstReturnValue = new List<CShortDescLongDescObject>();
            foreach (ConsequenceTypeInfo cti in AvailableConsequences)
            {
                // Matches the stored plug-in file name exactly; entries from LoadFromAssembly hold
                // Not Implemented and match only a DLLName of that text.
                if (cti.plugIn.Equals(plugIn.DLLName))
                {
                    lstReturnValue.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
                }
            }
            return lstReturnValue;
        }

        //This one doesn't test module enabled.
        public List<CShortDescLongDescObject> AllConsequences()
        {
            // Includes obsolete types and types whose filter would reject the current entity type.
            List<CShortDescLongDescObject> lstReturnValue = new List<CShortDescLongDescObject>();
            foreach (ConsequenceTypeInfo cti in AvailableConsequences)
            {
                lstReturnValue.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
            }
            return lstReturnValue;
        }

        /* 
         * IsValidForEntityType(..)
         * Determine if the consequence is available for the specified system and entity type.
         * Params:
         *  - systemName: SystemType
         *  - entityType: FORM_TYPE_RULESET_ENTITY | CONTEXT_RULESET_ENTITY | ... etc.
         *  - o: consequence item identifier (ConsequenceTypeInfo)
         * Returns:
         *  - bool => TRUE: the consequence is valid for the specified setting
         */
        public bool IsValidForEntityType(string systemName, string entityType, object o)
        {
            ConsequenceTypeInfo cti = (ConsequenceTypeInfo)o;
            // Same filter test as GetListOfConsequences but without the OBSOLETE check, so an
            // obsolete type still passes.
            if (cti.mi == null)
            {
                return true;
            }
            else if ((bool)cti.mi.Invoke(null, new object[] { systemName, entityType }))
            {
                return true;
            }
            return false;
        }

        public IConsequence GetConsequenceByName(CShortDescLongDescObject o)
        {
            return GetConsequenceByName(((ConsequenceTypeInfo)o.obj).t.ToString());
        }


        /*
         * GetConsequenceByName("Telsatra.AgiliProve.Core.Ruleset.Consequences.ConsequenceName")
         * Get a Consequences by passing the full string name of the consequence.
         * Params:
         *  - consequenceName: full string name of the consequence
         * Returns:
         *  - The consequence class instance
         */
        public IConsequence GetConsequenceByName(string consequenceName)
        {
            string searchName = consequenceName;
            // A name starting with BravoTia. has every occurrence of that text replaced by
            // Telsatra. before the search, so BravoTia.X.Y resolves to the type named
            // Telsatra.X.Y.
            if (searchName.StartsWith("BravoTia."))
            {
                searchName = searchName.Replace("BravoTia.", "Telsatra.");
            }
            foreach (ConsequenceTypeInfo cti in AvailableConsequences)
            {
                if (cti.t.ToString().Equals(searchName))
                {
                    // A new instance per call, made through the parameterless constructor each
                    // shown consequence declares.
                    return (IConsequence)Activator.CreateInstance(cti.t);
                }
            }
            // An unknown name throws rather than returning null.
            throw new RulesetLoadException("Couldn't load consequence: " + consequenceName + ".");
        }

        public Type GetConsequenceType(CShortDescLongDescObject obj)
        {
            return ((ConsequenceTypeInfo)obj.obj).t;
        }

        public string GetConsequenceDescription(string consequenceTypeString)
        {
            // Compares the exact full name with no BravoTia. rewrite; an unknown name gives the
            // fallback text instead of throwing.
            foreach (ConsequenceTypeInfo cti in AvailableConsequences)
            {
                if (cti.t.ToString().Equals(consequenceTypeString))
                {
                    return cti.LONG_DESC;
                }
            }
            return "No Extended Description";
        }

        /// <summary>
        /// Three passes in list order: all PreCommits, then all Commits, then all PostCommits;
        /// exceptions from Commit or PostCommit are not caught here.
        /// </summary>
        public static void RunCsqs(List<IConsequence> lst)
        {
            for (int rollStart = 0; rollStart < lst.Count; rollStart++)
            {
                IConsequence csq = lst[rollStart];
                try
                {
                    csq.DoPreCommit();
                }
                catch
                {
                    // The PreCommits before the failing one are rolled back and the exception
                    // rethrown unchanged, so nothing commits; with three consequences and the
                    // second failing, rollStart is 1, only lst[0] is rolled back and the third
                    // PreCommit never runs.
                    RollbackCsqs(lst, rollStart);
                    throw;
                }
            }
            foreach (IConsequence csq in lst)
            {
                csq.DoCommit();
            }
            foreach (IConsequence csq in lst)
            {
                csq.DoPostCommit();
            }
        }

        /// <summary>
        /// Calls DoRollback from failedPreCommit-1 down to 0, so the consequence whose PreCommit
        /// failed is not rolled back itself; 0 leaves nothing to undo.
        /// </summary>
        public static void RollbackCsqs(List<IConsequence> lst, int failedPreCommit)
        {
            if (failedPreCommit > 0)
            {
                for (int i = (failedPreCommit - 1); i >= 0; i--)
                {
                    lst[i].DoRollback();
                }
            }
        }

        public void LoadList(List<IConsequence> consequences, XElement passElement, IRulesetEntity rulesetEntity)
        {
            foreach (XElement xe in passElement.Elements())
            {
                // The impl attribute holds the full type name; an unknown name throws from
                // GetConsequenceByName, leaving consequences with the elements read before it.
                IConsequence c = GetConsequenceByName(xe.GetAttributeString("impl"));
                if (c != null)
                {
                    // The entity is set before DoLoadXML so it is already present while the
                    // element is read.
                    c.RulesetEntity = rulesetEntity;
                    c.DoLoadXML(xe);
                    consequences.Add(c);
                }
            }
        }

        public void SaveList(List<IConsequence> consequence, XmlWriter writer, bool excludeUID)
        {
            foreach (IConsequence c in consequence)
            {
                c.DoSaveXML(writer, excludeUID);
            }
        }

        /// <summary>
        /// Registers one plug-in assembly keyed by the CodeBase text after its last "/". A file
        /// already in PlugInConsequences is not scanned again; its entries are copied back into
        /// AvailableConsequences only when makeAvailable is set and they are missing. Returns false
        /// only on BadImageFormatException, otherwise true, even if no consequence type is found.
        /// </summary>
        public bool registerAssembly(System.Reflection.Assembly assembly, bool makeAvailable)
        {
            string plugInName = assembly.CodeBase.GetTextAfterLast("/");
            bool addPlugIn = false;
            
            foreach (ConsequenceTypeInfo x in PlugInConsequences)
            {
                if (x.plugIn.Equals(plugInName))
                {
                    addPlugIn = true;
                    // & evaluates both sides; Contains compares these same instances, so the loop
                    // never adds an entry twice.
                    if (!AvailableConsequences.Contains(x) & makeAvailable)
                    {
                        AvailableConsequences.Add(x);
                    }
                }
            }

            if (!addPlugIn)
            {
                try
                {
                    Version asmVersion = assembly.GetName().Version;

                    foreach (Type t in assembly.GetTypes())
                    {
                        if (typeof(IConsequence).IsAssignableFrom(t))
                        {
                            // Prints each matching type's full name, including ones later skipped
                            // for lacking SHORT_DESC.
                            System.Console.WriteLine(t.FullName);
                            ConsequenceTypeInfo cti = new ConsequenceTypeInfo();
                            cti.VERSION = asmVersion.ToString();
                            cti.plugIn = plugInName;
                            FieldInfo fi = t.GetField("SHORT_DESC");
                            if (fi != null)
                            {
                                cti.SHORT_DESC = (string)fi.GetValue(null);
                                cti.t = t;

                                fi = t.GetField("LONG_DESC");
                                if (fi != null)
                                {
                                    cti.LONG_DESC = (string)fi.GetValue(null);
                                }

                                if (t.GetField("OBSOLETE") != null)
                                {
                                    cti.OBSOLETE = true;
                                }

                                //Check for IsModuleEnabled(..) method
                                MethodInfo mi = t.GetMethod("IsModuleEnabled");
                                if (mi == null)
                                {
                                    mi = t.GetMethod("isModuleEnabled");
                                }
                                cti.mi = mi;

                                // Every recorded type goes into PlugInConsequences but into
                                // AvailableConsequences only with makeAvailable, so MakeAvailable
                                // can show it later.
                                if (makeAvailable)
                                {
                                    AvailableConsequences.Add(cti);
                                }
                                PlugInConsequences.Add(cti);

                            }

                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // Types recorded before the exception stay in both lists.
                    return false;
                }
                catch (ReflectionTypeLoadException rtle)
                {
                    throw rtle;
                }
            }
            return true;
        }


        /// <summary>
        /// True when any available entry came from the given plug-in file name, compared exactly.
        /// </summary>
        public bool IsAvailable(string fileName)
        {
            foreach (IConsequenceTypeInfo x in AvailableConsequences)
            {
                if (x.plugIn.Equals(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies every registered entry for the file into AvailableConsequences without scanning,
        /// so registerAssembly must have run for that file first.
        /// </summary>
        public void MakeAvailable(string fileName)
        {
            //Loop through ALL times PlugInConsequences
            foreach (IConsequenceTypeInfo x in PlugInConsequences)
            {
                if (x.plugIn.Equals(fileName))
                {
                    AvailableConsequences.Add(x);
                }
            }
        }

        public void RemoveAvailable(string fileName)
        {

            // Walks backwards so RemoveAt does not shift indices still to be visited;
            // PlugInConsequences keeps the entries for MakeAvailable.
            for (int i = (AvailableConsequences.Count - 1); i >= 0; i--)
            {
                if (AvailableConsequences[i].plugIn.Equals(fileName))
                {
                    AvailableConsequences.RemoveAt(i);
                }
            }
        }

        public int GetCount(string fileName)
        {
            int count = 0;
            foreach (IConsequenceTypeInfo x in PlugInConsequences)
            {
                // Counts registered plug-in types whether or not they are available and matches by
                // suffix, so foo.dll also counts entries for myfoo.dll.
                if (x.plugIn.EndsWith(fileName))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
