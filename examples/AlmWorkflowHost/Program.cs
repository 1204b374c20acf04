// The ALM client's part, as its workflow scripts do it: a stand-in ALM project (Mercury.TD.Client.Ota)
// is seeded, the AgiliProve COM object is created by its full type name and initialized, and module
// events are fired at it, printing each answer. Dialogs the engine shows are printed and closed, as a
// user would click them away.
// Start: AlmWorkflowHost.exe [AgiliProve server URL, default http://127.0.0.1:7075/api/]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;

namespace AlmWorkflowHost
{
    static class Program
    {
        const string ComponentName = "Telsatra.AgiliProve.ALM.COM.ALM_12_53.ComAlmContext, Telsatra.AgiliProve.ALM.COM.ALM_12_53";
        const string Ruleset = "<system name=\"Example\" version=\"1.0\" systemName=\"ALM\"><context minimumEngineVersion=\"*\" maximumEngineVersion=\"*\" /></system>";

        [STAThread]
        static int Main(string[] args)
        {
            string serverUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:7075/api/";
            var conn = OtaSeed.CreateConnection("DEFAULT", "Demo", "alex_alm",
                new Dictionary<string, string> { ["AGILIPROVE_LOCAL_ENGINE"] = "Y", ["AGILIPROVE_URL"] = serverUrl },
                new Dictionary<string, IDictionary<string, string>>
                {
                    ["BravoTia_AgiliProve_ALM_Config"] = new Dictionary<string, string>
                    {
                        ["configName"] = "Example", ["configVersion"] = "1.0", ["publishDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                        ["Context"] = Ruleset, ["CONTEXT_RULESET_ENTITY"] = "<rulesetEntity name=\"CONTEXT_RULESET_ENTITY\" />",
                    },
                });
            dynamic req = conn.ReqFactory.AddItem("Log-in page");
            req.Post();
            dynamic bug = conn.BugFactory.AddItem("Log-in button does nothing");
            bug.Status = "New";
            bug.Post();
            var Req_Fields = new WorkflowFields(req);
            var Bug_Fields = new WorkflowFields(bug);
            Console.WriteLine($"ALM project {conn.DomainName}/{conn.ProjectName}, user {conn.UserName}, AgiliProve server {serverUrl}");

            // The workflow script: Set agiliProveCOM = CreateObject(apComponentName)
            dynamic agiliProve = Activator.CreateInstance(Type.GetType(ComponentName, true));
            bool ok = Answer("Initialize", () => agiliProve.Initialize(conn, "1.0"));
            if (!ok)
            {
                Console.WriteLine("AgiliProve is not running in this session: the workflow goes on without it.");
                return 0;
            }
            dynamic reqEngine = agiliProve.GetReqEngine();
            dynamic defectEngine = agiliProve.GetDefectEngine();
            Answer("Req_FieldCanChange RQ_REQ_STATUS", () => reqEngine.Req_FieldCanChange(Req_Fields, "RQ_REQ_STATUS", "Passed"));
            Answer("Req_CanPost", () => reqEngine.Req_CanPost(Req_Fields));
            Answer("Bug_FieldChange BG_STATUS", () => { defectEngine.Defect_FieldChange(Bug_Fields, "BG_STATUS"); return "done"; });
            Answer("Defect_ActionCanExecute Defect.Delete", () => defectEngine.Defect_ActionCanExecute(Bug_Fields, null, "Defect.Delete"));
            Answer("CanLogout", () => agiliProve.CanLogout());
            return 0;
        }

        /// <summary>Runs one call as a workflow script, printing its answer and the dialogs it shows (closing them).</summary>
        static dynamic Answer(string call, Func<dynamic> run)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Console.WriteLine($"  [dialog] {f.Text}: {f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f)}");
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                dynamic answer = run();
                Console.WriteLine($"{call}: {answer}");
                return answer;
            }
            finally { timer.Dispose(); }
        }
    }
}
