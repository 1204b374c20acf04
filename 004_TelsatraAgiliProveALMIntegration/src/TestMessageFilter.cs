/*
 * Loads the ruleset editor executable found beside the running assembly and hooks it to
 * application keystrokes through a single shared message filter. GetInstance builds the instance
 * once, then only swaps in the newest AlmContext, so hotkeys act on the latest connection.
 * PreFilterMessage reacts to key-down messages: Ctrl+Shift+Z lazily creates the editor and shows
 * it, Ctrl+Alt+Z opens a script debug window, and Ctrl+Alt+X forces a garbage collection. Through
 * IUpdateRulesetContext, the editor can push a replacement ruleset context back into the shared
 * AlmContext.
 */
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.ScriptParams;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Services;
using System;
using System.IO;
using System.Windows.Forms;

using Telsatra.AgiliProve.Core.Ruleset;
using System.Reflection;
using Telsatra.AgiliProve.ALM.API.Helper;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public class TestMessageFilter : IMessageFilter, IUpdateRulesetContext
    {
        /// <summary>
        /// Shared instance. After a failed first construction it stays set with _bInitSuccess
        /// false, so later GetInstance calls keep returning null rather than retrying.
        /// </summary>
        private static TestMessageFilter _o;
        public bool _bInitSuccess = false;
        public AlmContext _oContext = null;
        public Assembly RulesetEditorAssembly = null;

        /// <summary>
        /// Created on the first Ctrl+Shift+Z and reused afterward, so startEditor runs only once
        /// per instance.
        /// </summary>
        private IEditor oEditor = null;



        private TestMessageFilter(AlmContext oContext)
        {
            _oContext = oContext;
            try
            {
                // Only the directory of this assembly is needed; the field is then overwritten
                // with the editor assembly loaded from that folder.
                RulesetEditorAssembly = Assembly.GetExecutingAssembly();
                string sLocationCurrentAss = Path.GetDirectoryName(RulesetEditorAssembly.Location);

            
                RulesetEditorAssembly = Assembly.LoadFrom(Path.Combine(sLocationCurrentAss, "AgiliProve.Ruleset.Editor.exe"));
            
                // If any step here throws, _bInitSuccess stays false and GetInstance returns null.
                SystemListService.Initialize(false);
                SystemListService.AddSystem("ALM", "AgiliProve.ALM.Web", "Telsatra.AgiliProve.ALM.Web.ALMSystem", "");
                _bInitSuccess = true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                MessageBox.Show("Couldn't find support for Ruleset Editor");
            }
        }

        public static TestMessageFilter GetInstance(AlmContext oContext)
        {
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string sLocationCurrentAss = Path.Combine(Path.GetDirectoryName(asm.Location), "AgiliProve.Ruleset.Editor.exe");
            // Without the editor file, null is returned before any instance is built.
            if (!File.Exists(sLocationCurrentAss))
                return null;
            if (_o == null)
            {
                _o = new TestMessageFilter(oContext);
                if (!_o._bInitSuccess) return null;
            }
            else
            {
                // Later calls keep the existing instance but retarget it at the caller's context.
                _o._oContext = oContext;
            }

            if (_o._bInitSuccess)
                return _o;
            return null;
        }

        public bool PreFilterMessage(ref Message m)
        {
            // 256 is WM_KEYDOWN, and WParam carries the virtual key code, which for letters equals
            // the uppercase character.
            if (m.Msg == 256 && m.WParam.ToInt32() == (int)'Z')
            { // ctrl + shift + z
                // With Ctrl, Shift and Alt all held, both this branch and the Ctrl+Alt branch
                // below run.
                if (((Control.ModifierKeys & Keys.Shift) == Keys.Shift) &&
                    ((Control.ModifierKeys & Keys.Control) == Keys.Control))
                {
                    if (oEditor == null)
                    {

                        Type[] types = RulesetEditorAssembly.GetTypes();
                        Type type = RulesetEditorAssembly.GetType("Telsatra.AgiliProve.Ruleset.Editor.StartEditor");
                        oEditor = (IEditor)Activator.CreateInstance(type);
                        oEditor.startEditor(_oContext.RulesetContext);


                    }
                    // Marked attached on every open, whether the editor is new or reused.
                    _oContext.RulesetContext.IsAttached = true;
                    try
                    {
                        SettingsHelper.SetAlmInfo(_oContext.ALM_URL, _oContext.otaTDConn.DomainName, _oContext.otaTDConn.ProjectName);
                        oEditor.showEditor(_oContext.RulesetContext, this);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Couldn't start the ruleset editor.\r\n" + ex.ToString());
                    }
                }
                if (((Control.ModifierKeys & Keys.Control) == Keys.Control) &&
                ((Control.ModifierKeys & Keys.Alt) == Keys.Alt))
                { // ctrl + alt + z
                    ScriptDebug scriptDebug = new ScriptDebug(_oContext.RulesetContext);
                    scriptDebug.Show();
                }
            }

            if (m.Msg == 256 && m.WParam.ToInt32() == (int)'X')
            { // ctrl + alt + X
                if (((Control.ModifierKeys & Keys.Control) == Keys.Control) && ((Control.ModifierKeys & Keys.Alt) == Keys.Alt))
                {
                    GC.Collect();
                }
            }
            // Returning false lets every message, hotkeys included, continue to its target
            // control.
            return false;
        }



        public void hideEditor()
        {
        }

        /// <summary>
        /// The editor passes back a replacement context, which is stored in the shared AlmContext.
        /// </summary>
        public void UpdateRulesetContext(IRulesetContext rulesetContext)
        {
            _oContext.SetRulesetContext(rulesetContext);
        }

        public string Title
        {
            // For domain D and project P this yields "[ D / P ]".
            get { return "[ " + _oContext.otaTDConn.DomainName + " / " + _oContext.otaTDConn.ProjectName + " ]"; }
        }
    }
}
