/*
 * Keeps the catalogue of verification types found by reflection and creates verification instances
 * from it by type name. ResetLists rebuilds the available list from this assembly, from extra
 * assemblies and from the plug-in manager. registerAssembly scans a plug-in file once and caches
 * its types; MakeAvailable and RemoveAvailable then move a file's types in and out of the
 * available list without scanning again. The listing and lookup methods search only the available
 * list. Creation by name is what LoadList uses to rebuild verifications from XML, each child
 * element naming its type in an "impl" attribute.
 */
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
    [ExcludeFromCodeCoverage]
    public class VerificationUtil : IVerificationUtil
    {
        private Guid ClassGuid = Guid.NewGuid();

        /// <summary>
        /// The listing, lookup and creation methods read only AvailableVerifications.
        /// PlugInVerifications caches every type scanned by registerAssembly, whether or not it was
        /// made available.
        /// </summary>
        private List<IVerificationTypeInfo> AvailableVerifications = new List<IVerificationTypeInfo>();
        private List<IVerificationTypeInfo> PlugInVerifications = new List<IVerificationTypeInfo>();


        /// <summary>
        /// Clears the list of available checks and fills it again.
        /// </summary>
        public void ResetLists(List<Assembly> addlAssemblies, IPlugInManager plugInManager)
        {
            // Only the available list is cleared; the plug-in cache is kept.
            AvailableVerifications.Clear();
            // The executing assembly is this ruleset assembly, so its built-in verifications are
            // catalogued first.
            Assembly mainAssembly = Assembly.GetExecutingAssembly();
            LoadFromAssembly(mainAssembly);

            if (addlAssemblies != null && addlAssemblies.Count > 0)
            {
                foreach (var asm in addlAssemblies)
                {
                    LoadFromAssembly(asm);
                }
            }

            if (plugInManager != null)
            {
                foreach (var tmp in plugInManager.AllPlugInsDictionary.Values)
                {
                    // A plug-in's types are added only when a loaded, non-dynamic assembly has a
                    // Location equal to PlugInPath plus DLLName. The two parts are joined as plain
                    // strings, so for "C:\p\" and "x.dll" the match is against "C:\p\x.dll".
                    // Dynamic assemblies are skipped because they have no file location.
                    if(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => (!m.IsDynamic && m.Location.Equals(plugInManager.PlugInPath + tmp.DLLName))) != null)
                    {
                        AvailableVerifications.AddRange(tmp.GetVerificationTypeInfos());
                    }
                }    
            }
        }

        /// <summary>
        /// A type is catalogued only if it implements IVerification and has a public SHORT_DESC
        /// field. Version and plugIn are set to "Not Implemented", so these entries never match a
        /// plug-in file name in the plug-in filters.
        /// </summary>
        private void LoadFromAssembly(Assembly asm)
        {
            foreach (Type type in asm.GetTypes())
            {
                if (typeof(IVerification).IsAssignableFrom(type))
                {
                    VerificationTypeInfo vti = new VerificationTypeInfo();
                    vti.VERSION = "Not Implemented";
                    vti.plugIn = "Not Implemented";

                    // GetValue(null) reads the field as a static or const value, which is how the
                    // verification classes declare it.
                    FieldInfo fi = type.GetField("SHORT_DESC");

                    if (fi != null)
                    {
                        vti.SHORT_DESC = (string)fi.GetValue(null);
                        vti.t = type;

                        FieldInfo longDescField = type.GetField("LONG_DESC");

                        if (longDescField != null)
                        {
                            vti.LONG_DESC = (string)longDescField.GetValue(null);
                        }

                        // Obsolete status depends only on whether an OBSOLETE field exists; its
                        // value is never read.
                        if (type.GetField("OBSOLETE") != null)
                        {
                            vti.OBSOLETE = true;
                        }

                        // GetMethod matches names case-sensitively, so both casings are tried. If
                        // neither exists, mi stays null and the type counts as enabled everywhere.
                        MethodInfo mi = type.GetMethod("IsModuleEnabled");

                        if (mi == null)
                        {
                            mi = type.GetMethod("isModuleEnabled");
                        }

                        vti.mi = mi;
                        
                        AvailableVerifications.Add(vti);
                    }
                }
            }
        }

        public List<CShortDescLongDescObject> GetListOfVerifications(String systemName, String entityType)
        {
            List<CShortDescLongDescObject> tmp = new List<CShortDescLongDescObject>();

            foreach (VerificationTypeInfo vti in AvailableVerifications)
            {
                // Because && binds tighter than ||, obsolete types are listed only while Shift and
                // Control are both held at the time of the call.
                if (!vti.OBSOLETE || (Control.ModifierKeys & Keys.Shift) == Keys.Shift && ((Control.ModifierKeys & Keys.Control) == Keys.Control))
                {
                    if (vti.mi == null)
                    {
                        tmp.Add(new CShortDescLongDescObject(vti.SHORT_DESC, vti.LONG_DESC, vti));
                    }
                    else
                    {
                        // The enable-check is invoked without a target, so it must be static, take
                        // (system, entityType) and return a bool.
                        if ((bool)vti.mi.Invoke(null, new object[] { systemName, entityType }))
                        {
                            tmp.Add(new CShortDescLongDescObject(vti.SHORT_DESC, vti.LONG_DESC, vti));
                        }
                    }
                }
            }

            return tmp;
        }


        public List<CShortDescLongDescObject> GetListOfVerifications(IPlugIn plugIn)
        {
            List<CShortDescLongDescObject> tmp = new List<CShortDescLongDescObject>();

            foreach (VerificationTypeInfo vti in AvailableVerifications)
            {
                // Compares the stored file name exactly with the plug-in's DLLName.
                if (vti.plugIn.Equals(plugIn.DLLName))
                {
                    tmp.Add(new CShortDescLongDescObject(vti.SHORT_DESC, vti.LONG_DESC, vti));
                }
            }

            return tmp;
        }

        public List<CShortDescLongDescObject> AllVerifications()
        {
            List<CShortDescLongDescObject> tmp = new List<CShortDescLongDescObject>();

            foreach (VerificationTypeInfo vti in AvailableVerifications)
            {
                tmp.Add(new CShortDescLongDescObject(vti.SHORT_DESC, vti.LONG_DESC, vti));
            }

            return tmp;
        }


        /// <summary>
        /// o is expected to be a VerificationTypeInfo, such as the obj carried by a listed entry.
        /// The check matches GetListOfVerifications but skips the obsolete filter.
        /// </summary>
        public bool IsValidForEntityType(string systemName, string entityType, object o)
        {
            VerificationTypeInfo vti = (VerificationTypeInfo)o;

            if (vti.mi == null)
            {
                return true;
            }
            else
            {
                if ((bool)vti.mi.Invoke(null, new object[] { systemName, entityType }))
                {
                    return true;
                }
            }

            return false;
        }

        public string GetVerificationDescription(string verificationTypeString)
        {
            foreach (VerificationTypeInfo vti in AvailableVerifications)
            {
                // Type.ToString() gives the namespace-qualified name, which is also the form used
                // for lookup and in saved "impl" attributes.
                if(vti.t.ToString().Equals(verificationTypeString))
                {
                    return vti.LONG_DESC;
                }
            }

            // Returned when no available type has that name.
            return "No Extended Description";
        }

        public IVerification GetVerificationByName(CShortDescLongDescObject o)
        {
            // Goes through the type name, so each call creates a fresh instance.
            return GetVerificationByName(((VerificationTypeInfo)o.obj).t.ToString());
        }


        public IVerification GetVerificationByName(string verificationName)
        {
            object o = null;
            string typeName = verificationName;

            // Names stored under the old "BravoTia." prefix are mapped to "Telsatra." so older
            // saved rulesets still load.
            if(typeName.StartsWith("BravoTia."))
            {
                // Replace changes every occurrence of the prefix text in the name, not just the
                // leading one.
                typeName = typeName.Replace("BravoTia.", "Telsatra.");
            }

            // The first type whose full name matches is instantiated through its parameterless
            // constructor.
            foreach (VerificationTypeInfo vti in AvailableVerifications)
            {
                if(vti.t.ToString().Equals(typeName))
                {
                    o = Activator.CreateInstance(vti.t);
                    break;
                }
            }

            if(o == null)
            {
                // An unknown name throws here instead of returning null, so one bad element ends
                // the whole LoadList call.
                throw new RulesetLoadException("Couldn't load verification: " + verificationName + ".");
            }

            return (IVerification)o;
        }

        public Type GetVerificationType(CShortDescLongDescObject obj)
        {
            return ((VerificationTypeInfo)obj.obj).t;
        }

        /// <summary>
        /// Creates the verifications described by the child elements and adds them to the list.
        /// </summary>
        /// <param name="verifications"></param>
        /// <param name="xmlElement"></param>
        /// <param name="rulesetEntity"></param>
        public void LoadList(List<IVerification> verifications, XElement xmlElement, IRulesetEntity rulesetEntity)
        {
            foreach (XElement node in xmlElement.Elements())
            {
                // The RulesetEntity is set before DoLoadXML, so it is in place while the element
                // is being read.
                IVerification tmp = GetVerificationByName(node.GetAttributeString("impl"));
           
                if (tmp != null)
                {
                    tmp.RulesetEntity = rulesetEntity;
                    tmp.DoLoadXML(node);
                    verifications.Add(tmp);
                }
            }
        }


        public void SaveList(List<IVerification> verifications, System.Xml.XmlWriter writer, bool excludeUID)
        {
            foreach (IVerification verification in verifications)
            {
                // Each verification writes its own XML, in list order.
                verification.DoSaveXML(writer, excludeUID);
            }
        }


        public bool registerAssembly(Assembly assembly, bool makeAvailable)
        {
            string assemblyName = assembly.CodeBase.GetTextAfterLast("/");
            bool found = false;

            // If this file was scanned before, its cached entries are reused instead of scanning
            // again. With makeAvailable, any cached entries missing from the available list are
            // added.
            foreach (VerificationTypeInfo vti in PlugInVerifications)
            {
                if (vti.plugIn.Equals(assemblyName))
                {
                    found = true;

                    if (!AvailableVerifications.Contains(vti) & makeAvailable)
                    {
                        AvailableVerifications.Add(vti);
                    }
                }
            }

            if (!found)
            {
                try
                {
                    // Every type found in the assembly records the assembly's version.
                    var version = assembly.GetName().Version;

                    foreach (Type type in assembly.GetTypes())
                    {
                        if (typeof(IVerification).IsAssignableFrom(type))
                        {
                            Console.WriteLine(type.FullName);
                            VerificationTypeInfo vti = new VerificationTypeInfo();
                            vti.VERSION = version.ToString();
                            vti.plugIn = assemblyName;

                            FieldInfo fi = type.GetField("SHORT_DESC");

                            if (fi != null)
                            {
                                vti.SHORT_DESC = (string)fi.GetValue(null);
                                vti.t = type;

                                FieldInfo longDescField = type.GetField("LONG_DESC");

                                if (longDescField != null)
                                {
                                    vti.LONG_DESC = (string)longDescField.GetValue(null);
                                }

                                if (type.GetField("OBSOLETE") != null)
                                {
                                    vti.OBSOLETE = true;
                                }

                                MethodInfo mi = type.GetMethod("IsModuleEnabled");

                                if (mi == null)
                                {
                                    mi = type.GetMethod("isModuleEnabled");
                                }

                                vti.mi = mi;

                                // New entries are always cached, but they are added to the
                                // available list only when makeAvailable is true.
                                if(makeAvailable)
                                {
                                    AvailableVerifications.Add(vti);
                                }

                                PlugInVerifications.Add(vti);
                            }
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // A file that is not a valid .NET assembly returns false. The method returns
                    // true in every other case, including an assembly with no verification types.
                    return false;
                }
                catch (ReflectionTypeLoadException e)
                {
                    throw e;
                }
            }

            return true;
        }


        /// <summary>
        /// True when any available entry came from exactly this file name.
        /// </summary>
        public bool IsAvailable(string fileName)
        {
            foreach (IVerificationTypeInfo vti in AvailableVerifications)
            {
                if (vti.plugIn.Equals(fileName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Re-adds a file's cached entries from PlugInVerifications, for example after
        /// RemoveAvailable, without scanning the assembly again.
        /// </summary>
        public void MakeAvailable(string fileName)
        {
            foreach (var vti in PlugInVerifications)
            {
                if (vti.plugIn.Equals(fileName))
                {
                    AvailableVerifications.Add(vti);
                }
            }
        }

        public void RemoveAvailable(string fileName)
        {
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for(int i = AvailableVerifications.Count - 1; i >= 0; i--)
            {
                if(AvailableVerifications[i].plugIn.Equals(fileName))
                {
                    AvailableVerifications.RemoveAt(i);
                }
            }
        }

        public int GetCount(string fileName)
        {
            int count = 0;

            // Counts cached entries whether or not they are available. EndsWith lets a bare file
            // name match a stored name that ends with it.
            foreach(IVerificationTypeInfo vti in PlugInVerifications)
            {
                if(vti.plugIn.EndsWith(fileName))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
