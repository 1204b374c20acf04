/*
 * Keeps a registry of condition types found by reflection and hands out description lists, long
 * descriptions and new instances of them. Two lists are kept: AvailableConditions is what the
 * listing and lookup methods search, while PlugInConditions caches every condition
 * registerAssembly has scanned, so a plug-in's conditions can be added to or dropped from the
 * available list by file name without rescanning. Both lists start empty, so ResetLists,
 * registerAssembly or MakeAvailable must run before lookups find anything. Entries travel to
 * callers inside CShortDescLongDescObject, and the methods that take one back cast its object to
 * ConditionTypeInfo. LoadList builds a condition list from XML and CheckConditions evaluates such
 * a list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    [ExcludeFromCodeCoverage]
    public class ConditionUtil : IConditionUtil
    {
        /// <summary>
        /// Searched by the listing, description and by-name methods; it can hold entries from this
        /// assembly, extra assemblies, a plug-in manager and registerAssembly.
        /// </summary>
        List<IConditionTypeInfo> AvailableConditions = new List<IConditionTypeInfo>();
        /// <summary>
        /// Every condition scanned by registerAssembly, whether or not it was made available;
        /// ResetLists never clears it, so it works as a cache keyed by plug-in file name.
        /// </summary>
        List<IConditionTypeInfo> PlugInConditions = new List<IConditionTypeInfo>();

        /// <summary>
        /// Conditions from this assembly are added first, then the extra assemblies, then plug-in
        /// conditions. The available list is cleared beforehand, so a second call rebuilds it.
        /// </summary>
        public void ResetLists(List<Assembly> addlAssemblies, IPlugInManager plugInManager)
        {
            AvailableConditions.Clear();
            Assembly asmCurrent = Assembly.GetExecutingAssembly();
            LoadFromAssembly(asmCurrent);

            if (addlAssemblies != null && addlAssemblies.Count > 0)
            {
                foreach (Assembly asm in addlAssemblies)
                {
                    LoadFromAssembly(asm);
                }
            }

            if (plugInManager != null)
            {
                foreach (IPlugIn tmp in plugInManager.AllPlugInsDictionary.Values)
                {
                    // A plug-in's conditions are added only if a non-dynamic assembly whose
                    // Location exactly equals PlugInPath joined with DLLName is already loaded in
                    // the app domain; dynamic assemblies are filtered out before their Location is
                    // read.
                    if (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => !m.IsDynamic &&
m.Location.Equals(plugInManager.PlugInPath + tmp.DLLName)) != null)
                    {
                        // These entries are whatever the plug-in's GetConditionTypeInfos returns,
                        // not the result of the reflection scan below.
                        AvailableConditions.AddRange(tmp.GetConditionTypeInfos());
                    }
                }
            }
        }

        /// <summary>
        /// Records each type assignable to ICondition that exposes a public SHORT_DESC field; types
        /// without one are skipped silently. GetField without FlattenHierarchy does not return a
        /// base class's static field, so each condition type must declare SHORT_DESC itself.
        /// GetTypes throwing ReflectionTypeLoadException is not caught here and leaves ResetLists
        /// part way through.
        /// </summary>
        private void LoadFromAssembly(Assembly asm)
        {
            Type[] types = asm.GetTypes();
            foreach (Type t in types)
            {
                if (typeof(ICondition).IsAssignableFrom(t))
                {
                    ConditionTypeInfo cti = new ConditionTypeInfo();
                    // The same placeholder text goes into plugIn, so IsAvailable, RemoveAvailable
                    // and the plug-in overload of GetListOfConditions match these entries only
                    // when given that exact string.
                    cti.VERSION = "Not Implemented";
                    cti.plugIn = "Not Implemented";
                    FieldInfo shortDescField = t.GetField("SHORT_DESC");
                    if (shortDescField != null)
                    {
                        cti.SHORT_DESC = (String)shortDescField.GetValue(null);
                        cti.t = t;

                        FieldInfo longDescField = t.GetField("LONG_DESC");
                        if (longDescField != null)
                        {
                            cti.LONG_DESC = (String)longDescField.GetValue(null);
                        }

                        // Only the presence of an OBSOLETE field is tested; its value is never
                        // read, so a field holding false still marks the type obsolete.
                        FieldInfo obs = t.GetField("OBSOLETE");
                        if (obs != null)
                        {
                            cti.OBSOLETE = true;
                        }

                        // GetMethod is case-sensitive, so both capitalisations are tried. If
                        // neither exists mi stays null, which the listing methods treat as enabled
                        // for every system and entity type.
                        MethodInfo mi = t.GetMethod("IsModuleEnabled");
                        if (mi == null)
                        {
                            mi = t.GetMethod("isModuleEnabled");
                        }
                        cti.mi = mi;

                        AvailableConditions.Add(cti);
                    }
                }
            }
        }

        /// <summary>
        /// Obsolete entries are hidden unless Shift and Control are both held at the moment of the
        /// call, and entries with an enabling method appear only when it returns true; for example
        /// HasSignatureCondition is left out for entity type CONTEXT_RULESET_ENTITY because its
        /// IsModuleEnabled returns false there.
        /// </summary>
        public List<CShortDescLongDescObject> GetListOfConditions(String system, String rulesetEntityType)
        {
            List<CShortDescLongDescObject> al = new List<CShortDescLongDescObject>();
            foreach (ConditionTypeInfo cti in AvailableConditions)
            {
                if ((!cti.OBSOLETE) || ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control))
                {
                    if (cti.mi == null)
                    {
                        al.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
                    }
                    else if ((Boolean)cti.mi.Invoke(null, new Object[] {system, rulesetEntityType}))
                    {
                        al.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
                    }
                }
            }
            return al;
        }

        // This one is for finding plug-ins
        public List<CShortDescLongDescObject> GetListOfConditions(IPlugIn plugIn)
        {
            List<CShortDescLongDescObject> al = new List<CShortDescLongDescObject>();
            foreach (ConditionTypeInfo cti in AvailableConditions)
            {
                // Exact match against DLLName with no obsolete or enabling check; entries from
                // LoadFromAssembly carry the placeholder name and so only match a DLLName equal to
                // it.
                if (cti.plugIn.Equals(plugIn.DLLName))
                {
                    al.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
                }
            }
            return al;
        }

        /// <summary>
        /// Every available entry, obsolete or disabled included, in the order it was registered.
        /// </summary>
        public List<CShortDescLongDescObject> AllConditions()
        {
            List<CShortDescLongDescObject> al = new List<CShortDescLongDescObject>();
            foreach (ConditionTypeInfo cti in AvailableConditions)
            {
                al.Add(new CShortDescLongDescObject(cti.SHORT_DESC, cti.LONG_DESC, cti));
            }
            return al;
        }

        /// <summary>
        /// Applies the same enabling test as GetListOfConditions to one entry but ignores the
        /// obsolete flag; o must be a ConditionTypeInfo or the cast throws.
        /// </summary>
        public bool IsValidForEntityType(String system, String rulesetEntityType, Object o)
        {
            ConditionTypeInfo cti = (ConditionTypeInfo)o;

            if (cti.mi == null)
            {
                return true;
            }
            if ((Boolean)cti.mi.Invoke(null, new Object[] {system, rulesetEntityType}))
            {
                return true;
            }

            return false;
        }

        public ICondition GetConditionByName(CShortDescLongDescObject o)
        {
            // Goes through the string overload with the stored type's full name, so the same
            // search, rename rule and exception apply.
            return GetConditionByName(((ConditionTypeInfo)o.obj).t.ToString());
        }

        /// <summary>
        /// Names beginning with "BravoTia." are rewritten to "Telsatra." so that older stored names
        /// still resolve. The match is on the full type name and is case-sensitive. A null name
        /// throws. An unknown name raises RulesetLoadException instead of returning null.
        /// </summary>
        public ICondition GetConditionByName(String conditionName)
        {
            String myCondition = conditionName;
            if (myCondition.StartsWith("BravoTia."))
            {
                // Replace rewrites every occurrence, not just the prefix: 'BravoTia.A.BravoTia.B'
                // becomes 'Telsatra.A.Telsatra.B'.
                myCondition = myCondition.Replace("BravoTia.", "Telsatra.");
            }

            foreach (ConditionTypeInfo cti in AvailableConditions)
            {
                if (cti.t.ToString().Equals(myCondition))
                {
                    // The first entry with a matching name wins, and each call creates a fresh
                    // instance through the parameterless constructor, which is where the
                    // conditions register their parameters.
                    return (ICondition)Activator.CreateInstance(cti.t);
                }
            }
            // The message quotes the name as passed in, before any rewrite.
            throw new RulesetLoadException("Couldn't load condition: " + conditionName + ".");
        }

        public Type GetConditionType(CShortDescLongDescObject obj)
        {
            return ((ConditionTypeInfo)obj.obj).t;
        }

        /// <summary>
        /// Matches the full type name exactly, without the BravoTia rewrite that GetConditionByName
        /// applies, and falls back to a fixed text when nothing matches.
        /// </summary>
        public String GetConditionDescription(String condtionTypeString)
        {
            foreach (ConditionTypeInfo cti in AvailableConditions)
            {
                if (cti.t.ToString().Equals(condtionTypeString))
                {
                    return cti.LONG_DESC;
                }
            }

            return "No Extended Description";
        }

        /// <summary>
        /// Each child element becomes one condition named by its impl attribute, appended in
        /// document order. The entity is attached before DoLoadXML so loading can already use it.
        /// An unknown impl throws RulesetLoadException from GetConditionByName, ending the load
        /// with the earlier conditions already in the list.
        /// </summary>
        public void LoadList(List<ICondition> conditions, XElement passElement, IRulesetEntity rulesetEntity)
        {
            foreach (XElement cnd in passElement.Elements())
            {
                ICondition c = GetConditionByName(cnd.GetAttributeString("impl"));
                if (c != null)
                {
                    c.RulesetEntity = rulesetEntity;
                    c.DoLoadXML(cnd);
                    conditions.Add(c);
                }
            }
        }

        /// <summary>
        /// Evaluates in list order and stops at the first false, so later conditions are not run;
        /// an empty list yields true.
        /// </summary>
        public static Boolean CheckConditions(List<ICondition> conditions)
        {
            foreach (ICondition c in conditions)
            {
                // All conditions must return true.  If one returns false, return false.
                if (!c.DoCheckCondition())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Registers one plug-in assembly under its file name. A file seen before reuses its cached
        /// entries, optionally making them available; a new file is scanned like LoadFromAssembly
        /// but tagged with the assembly version and file name. Returns false only when
        /// BadImageFormatException is caught during the scan, and true otherwise, even when no
        /// conditions were found.
        /// </summary>
        public bool registerAssembly(Assembly assembly, bool makeAvailable)
        {
            String fileName = assembly.CodeBase.GetTextAfterLast("/");

            Boolean found = false;
            foreach (ConditionTypeInfo cti in PlugInConditions)
            {
                if (cti.plugIn.Equals(fileName))
                {
                    found = true;
                    // ConditionTypeInfo does not override Equals, so Contains compares references;
                    // registering the same file again with makeAvailable true does not add a
                    // cached entry twice.
                    if (!AvailableConditions.Contains(cti) & makeAvailable)
                    {
                        AvailableConditions.Add(cti);
                    }
                }
            }

            // The scan runs only for a file name not yet cached, so a different assembly
            // registered under the same file name reuses the old entries.
            if (!found)
            {
                try
                {
                    Version v = assembly.GetName().Version;
                    Type[] types = assembly.GetTypes();
                    foreach (Type t in types)
                    {
                        if (typeof(ICondition).IsAssignableFrom(t))
                        {
                            // Every ICondition type found is written to the console, including
                            // those skipped below for lacking SHORT_DESC.
                            Console.WriteLine(t.FullName);
                            ConditionTypeInfo cti = new ConditionTypeInfo();
                            cti.VERSION = v.ToString();
                            cti.plugIn = fileName;
                            FieldInfo shortDescField = t.GetField("SHORT_DESC");
                            if (shortDescField != null)
                            {
                                cti.SHORT_DESC = (String)shortDescField.GetValue(null);
                                cti.t = t;

                                FieldInfo longDescField = t.GetField("LONG_DESC");
                                if (longDescField != null)
                                {
                                    cti.LONG_DESC = (String)longDescField.GetValue(null);
                                }

                                FieldInfo obs = t.GetField("OBSOLETE");
                                if (obs != null)
                                {
                                    cti.OBSOLETE = true;
                                }

                                MethodInfo mi = t.GetMethod("IsModuleEnabled");
                                if (mi == null)
                                {
                                    mi = t.GetMethod("isModuleEnabled");
                                }
                                cti.mi = mi;

                                // Entries always go into the cache but reach the available list
                                // only when makeAvailable is true; MakeAvailable can add them
                                // later.
                                if (makeAvailable)
                                {
                                    AvailableConditions.Add(cti);
                                }
                                PlugInConditions.Add(cti);
                            }
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    return false;
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Type load failures go to the caller instead of becoming a false result.
                    throw ex;
                }
            }
            return true;
        }

        /// <summary>
        /// True when at least one available entry carries exactly this plug-in file name, so a file
        /// that contributed no conditions never counts as available.
        /// </summary>
        public bool IsAvailable(String fileName)
        {
            foreach (IConditionTypeInfo cti in AvailableConditions)
            {
                if (cti.plugIn.Equals(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        public void MakeAvailable(String fileName)
        {
            // Copies every cached entry for the file with no duplicate check, so calling it twice,
            // or after registerAssembly already made the file available, lists each condition
            // twice.
            foreach (IConditionTypeInfo cti in PlugInConditions)
            {
                if (cti.plugIn.Equals(fileName))
                {
                    AvailableConditions.Add(cti);
                }
            }
        }

        public void RemoveAvailable(String fileName)
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited; the cache keeps
            // them, so MakeAvailable can restore them.
            for (int i = AvailableConditions.Count - 1; i >= 0; i--)
            {
                if (AvailableConditions[i].plugIn.Equals(fileName))
                {
                    AvailableConditions.RemoveAt(i);
                }
            }
        }

        public int GetCount(String fileName)
        {
            int ret = 0;
            foreach (IConditionTypeInfo cti in PlugInConditions)
            {
                // Unlike the exact matches elsewhere this is a suffix test over the cache:
                // 'Extra.dll' also counts entries from 'MyExtra.dll'.
                if (cti.plugIn.EndsWith(fileName))
                {
                    ret++;
                }
            }
            return ret;
        }
    }
}
