extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin.UI;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Tests
{
    /// <summary>The server stand-in on a loopback port, started once; Fresh() empties it.</summary>
    static class Server
    {
        public static readonly int Port = FreePort();
        public static readonly string Url = $"http://127.0.0.1:{Port}";
        private static readonly string[] Setup = { "--user", "tester:pw", "--project", "DEFAULT/Demo" };
        private static readonly HttpListener Listener = server::AgiliProveServer.Program.Start(Port, Setup);

        public static server::AgiliProveServer.Project Fresh()
        {
            server::AgiliProveServer.ExcelAddinApi.Register(Setup);
            return server::AgiliProveServer.ExcelAddinApi.Projects[0];
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>
    /// Drives the modal wizard as a user would, from a timer on the wizard's thread: each step waits
    /// for its page, then fills it in and presses a button. Message boxes are read and closed.
    /// </summary>
    class Driver
    {
        public readonly List<string> Messages = new List<string>();
        private readonly Queue<(string Page, Action<Form> Act)> steps;
        private Exception error;
        private bool busy;
        private readonly DateTime deadline = DateTime.Now.AddSeconds(60);

        private Driver(IEnumerable<(string, Action<Form>)> steps) { this.steps = new Queue<(string, Action<Form>)>(steps); }

        /// <summary>Runs start (which shows the wizard) and the steps; the wizard is closed after the last one.</summary>
        public static Driver Run(Action start, params (string Page, Action<Form> Act)[] steps)
        {
            var driver = new Driver(steps);
            var done = new ManualResetEvent(false);
            UiThread.BeginInvoke((Action)(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += driver.Tick;
                    timer.Start();
                    try { start(); }
                    catch (Exception ex) { driver.error = ex; }
                    finally { done.Set(); }
                }
            }));
            done.WaitOne();
            if (driver.error != null) throw new Exception("Wizard step failed", driver.error);
            return driver;
        }

        /// <summary>Makes a control on the UI thread.</summary>
        public static T OnUiThread<T>(Func<T> make) => (T)UiThread.Invoke(make);

        /// <summary>
        /// One UI thread for every wizard and control: Mono's Windows Forms posts await continuations to the
        /// first thread that made a control, so every control is made on this thread.
        /// </summary>
        private static readonly Control UiThread = StartUiThread();

        private static Control StartUiThread()
        {
            Control invoker = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                invoker = new Control();
                invoker.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return invoker;
        }

        private void Tick(object sender, EventArgs e)
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => !(f is DlgImportWizard)).ToList())
            {
                var text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box);
                Messages.Add(box.Text + ": " + text);
                box.Close();
            }
            var wizard = Application.OpenForms.OfType<DlgImportWizard>().FirstOrDefault();
            if (busy || wizard == null) return;
            if (steps.Count == 0 || DateTime.Now > deadline)
            {
                if (steps.Count > 0) error = new TimeoutException("Still waiting for page " + steps.Peek().Page + " on " + Page(wizard));
                wizard.Close();
                return;
            }
            if (Page(wizard) != steps.Peek().Page) return;
            // Acting from a posted call, not in the tick, lets the timer tick on inside message boxes.
            busy = true;
            var act = steps.Dequeue().Act;
            wizard.BeginInvoke((Action)(() =>
            {
                try { act(wizard); }
                catch (Exception ex) { error = ex; steps.Clear(); }
                finally { busy = false; }
            }));
        }

        public static string Page(Form wizard) => wizard.Controls.OfType<UserControl>().FirstOrDefault()?.GetType().Name;

        public static T Get<T>(Form wizard, string name) where T : Control => (T)wizard.Controls.Find(name, true).Single();

        public static void Click(Form wizard, string name) => Get<Button>(wizard, name).PerformClick();

        public static List<string> Rows(Form wizard) =>
            Get<ListView>(wizard, "lvResults").Items.Cast<ListViewItem>().Select(i => i.Text + " |" + i.SubItems[1].Text.Trim()).ToList();

        /// <summary>The steps that connect, log in and choose DEFAULT/Demo.</summary>
        public static (string, Action<Form>)[] SignIn(string url = null) => new (string, Action<Form>)[]
        {
            ("ucConnect", w => { Get<TextBox>(w, "txtServer").Text = url ?? Server.Url; Click(w, "btnNext"); }),
            ("ucLogin", w => { Get<TextBox>(w, "txtUserId").Text = "tester"; Get<TextBox>(w, "txtPassword").Text = "pw"; Click(w, "btnNext"); }),
            ("ucDomainProject", w => { Get<ComboBox>(w, "cboDomain").SelectedItem = "DEFAULT"; Get<ComboBox>(w, "cboProject").SelectedItem = "Demo"; Click(w, "btnNext"); }),
        };

        /// <summary>The step that chooses requirements, from the whole sheet or from the selection.</summary>
        public static (string, Action<Form>) ImportRequirements(bool range) =>
            ("ucImportType", w => { Get<RadioButton>(w, "rbRequirement").Checked = true; Get<ComboBox>(w, "cboType").SelectedIndex = range ? 1 : 0; Click(w, "btnNext"); });
    }

    /// <summary>Builds stand-in sheets: the label row first, then rows of cells.</summary>
    static class Sheets
    {
        public static Excel.Worksheet Make(Excel.Application excel, string name, params string[][] rows)
        {
            var sheet = new Excel.Worksheet(excel, name);
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != null) sheet.Set(r + 1, c + 1, rows[r][c]);
            return sheet;
        }

        public static Excel.Window Window(Excel.Application excel, Excel.Range selection, params Excel.Worksheet[] sheets)
        {
            excel.ActiveSheet = sheets[0];
            excel.Selection = selection ?? sheets[0].Cells[1, 1];
            return new Excel.Window(excel, sheets);
        }
    }
}
