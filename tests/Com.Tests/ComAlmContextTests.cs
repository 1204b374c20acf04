using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.COM.ALM_12_53;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.Tests
{
    public class ComAlmContextTests
    {
        [Fact]
        public void Initialize_OnASeededProject_AnswersFalseWithoutALicence()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = AgiliProveServer.Program.Start(port, new string[0]);
            var conn = OtaSeed.CreateConnection(siteParameters: new Dictionary<string, string> { ["AGILIPROVE_LOCAL_ENGINE"] = "Y", ["AGILIPROVE_URL"] = $"http://127.0.0.1:{port}/api/" });
            dynamic ap = Activator.CreateInstance(Type.GetType("Telsatra.AgiliProve.ALM.COM.ALM_12_53.ComAlmContext, Telsatra.AgiliProve.ALM.COM.ALM_12_53"));
            bool ok = true;
            string shown;
            try { shown = Dialogs.Closed(() => ok = ap.Initialize(conn, "1.0")); } finally { server.Close(); }

            Assert.False(ok);
            Assert.Contains("Couldn't get User License", shown);
        }

        [Fact]
        public void LocalEngine_IsTakenFromBesideTheComDll_WhenTheSiteSaysSo()
        {
            var conn = OtaSeed.CreateConnection(siteParameters: new Dictionary<string, string> { ["AGILIPROVE_LOCAL_ENGINE"] = "Y" });
            string comDir = Path.GetDirectoryName(typeof(ComAlmContext).Assembly.Location);
            var extractor = new EngineExtractor();
            object engine = null;
            var e = Record.Exception(() => engine = extractor.CreateEngineInstance(conn));

            Assert.Equal(comDir + "\\AgiliProve.ALM.Integration.dll", (e as FileNotFoundException)?.FileName ?? engine.GetType().Assembly.Location);
            Assert.Equal(comDir + "\\DEFAULT__Demo\\", extractor.PlugInPath);
        }

        [Fact]
        public void EngineZipOfTheRootRequirement_IsUnpackedIntoItsVersionFolder_WithThePlugIns()
        {
            // In an application domain of its own: an engine already loaded in this one would be taken instead.
            AppDomain.CreateDomain("EngineZip", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ComAlmContextTests).Assembly.Location) }).DoCallBack(EngineZip);
        }

        static void EngineZip()
        {
            var conn = OtaSeed.CreateConnection();
            string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "zip")).Parent.FullName;
            File.WriteAllText(Path.Combine(work, "zip", "engine.txt"), "engine files");
            Attach(conn, work, "@9.9.0.1!AgiliProve engine.zip", f => ZipFile.CreateFromDirectory(Path.Combine(work, "zip"), f));
            Attach(conn, work, "@1.0.0.0!Sample.PlugIn.dll", f => File.WriteAllText(f, "plug-in"));
            string engineDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Telsatra_AgiliProve", "ALM_12_53", "9.9.0.1");
            if (Directory.Exists(engineDir)) Directory.Delete(engineDir, true);

            var extractor = new EngineExtractor();
            var e = Assert.Throws<FileNotFoundException>(() => extractor.CreateEngineInstance(conn));

            Assert.Equal("engine files", File.ReadAllText(Path.Combine(engineDir, "engine.txt")));
            Assert.Contains(Path.Combine(engineDir, "AgiliProve.ALM.Integration.dll"), e.FileName);
            Assert.Equal("plug-in", File.ReadAllText(Path.Combine(engineDir, "DEFAULT__Demo", "Sample.PlugIn.dll")));
        }

        [Fact]
        public void WrapperCall_IsForwardedToItsEngineMethodWithItsArguments()
        {
            var defect = new ComDefect();
            var engine = new DefectEngine();
            typeof(ComBaseEntity).GetField("EntImpl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(defect, engine);
            typeof(ComBaseEntity).GetField("EntImplType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(defect, typeof(DefectEngine));
            var fields = new object();

            Assert.False(defect.Defect_FieldCanChange(fields, "BG_STATUS", "Closed"));
            Assert.Equal(new[] { fields, "BG_STATUS", "Closed" }, engine.Args);
        }

        public class DefectEngine
        {
            public object[] Args;
            public bool Defect_FieldCanChange(object fields, string fieldName, object newValue) { Args = new[] { fields, fieldName, newValue }; return false; }
        }

        static void Attach(TDConnection conn, string folder, string name, Action<string> write)
        {
            string file = Path.Combine(folder, name);
            write(file);
            dynamic attachment = conn.ReqFactory[0].Attachments.AddItem(DBNull.Value);
            attachment.FileName = file;
            attachment.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            attachment.Post();
        }
    }

    static class Dialogs
    {
        /// <summary>Runs the action, closing each modal dialog it shows; gives back their captions and texts.</summary>
        public static string Closed(Action action)
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f));
                    f.Close();
                }
            };
            timer.Start();
            try { action(); } finally { timer.Dispose(); }
            return string.Join("\n", shown);
        }
    }
}
