// Stand-in for the AgiliProve server's Excel add-in calls (api/ExcelAddin/*): a plain sign-in over
// the users it was started with, a choice among the projects it holds, and the analysis and import
// of sheet rows into those in-memory projects: requirements and tests with their fields, design
// steps, coverage, requirement traces and attachments.
// Options: --user NAME:PASSWORD and --project DOMAIN/PROJECT, each as often as needed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;

namespace AgiliProveServer
{
    /// <summary>A requirement, test or design step that a project holds.</summary>
    public class Entity
    {
        public int Id;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public List<Entity> Steps = new List<Entity>();
        /// <summary>A requirement's covering tests; a test's covered requirements.</summary>
        public List<int> Coverage = new List<int>();
        /// <summary>The requirements that a requirement traces to.</summary>
        public List<int> Traces = new List<int>();
        public Dictionary<string, byte[]> Attachments = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
    }

    public class Project
    {
        public string Domain, Name;
        public List<Entity> Requirements = new List<Entity>(), Tests = new List<Entity>();
        public int LastId;
    }

    public static class ExcelAddinApi
    {
        private const int ExcelProtocolVersion = 1;
        /// <summary>The fields of each kind of entity; the first one names the entity.</summary>
        private static readonly string[] RequirementFields = { "Name", "Description", "Priority", "Req Type", "Author", "Comments" };
        private static readonly string[] TestFields = { "Test Name", "Description", "Type", "Status", "Designer" };
        private static readonly string[] StepFields = { "Step Name", "Description", "Expected Result" };
        /// <summary>The fields whose values come from a list.</summary>
        private static readonly Dictionary<string, string[]> Lists = new Dictionary<string, string[]>
        {
            ["Priority"] = new[] { "1-Low", "2-Medium", "3-High", "4-Very High", "5-Urgent" },
            ["Req Type"] = new[] { "Functional", "Business", "Testing", "Undefined" },
            ["Type"] = new[] { "MANUAL", "QUICKTEST_TEST", "BUSINESS-PROCESS" },
            ["Status"] = new[] { "Design", "Imported", "Ready", "Repair" },
        };

        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public static readonly List<Project> Projects = new List<Project>();
        private class Session { public Project Project; }
        private static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();

        public static void Register(string[] args)
        {
            Users.Clear();
            Projects.Clear();
            Sessions.Clear();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--user")
                {
                    var user = args[++i].Split(new[] { ':' }, 2);
                    Users[user[0]] = user.Length > 1 ? user[1] : "";
                }
                else if (args[i] == "--project")
                {
                    var project = args[++i].Split('/');
                    Projects.Add(new Project { Domain = project[0], Name = project[1] });
                }
            }
            Program.Routes["ExcelAddin/Ping"] = c => (200, new PingResponse
            {
                ServerTime = DateTime.Now,
                ServerURL = c.Request.Url.GetLeftPart(UriPartial.Authority),
                Version = typeof(ExcelAddinApi).Assembly.GetName().Version.ToString(),
                ExcelProtocolVersion = ExcelProtocolVersion
            });
            Program.Routes["ExcelAddin/Login"] = Login;
            Program.Routes["ExcelAddin/Logout"] = c => (200, Sessions.Remove(c.Request.Headers["TDSessionID"] ?? ""));
            Program.Routes["ExcelAddin/Connect"] = Connect;
            Program.Routes["ExcelAddin/Disconnect"] = Disconnect;
            // Every signed-in user may import each kind of entity.
            Program.Routes["ExcelAddin/ModulesAllowed"] = c => SessionOf(c)?.Project != null ? (200, string.Join(",", Enum.GetNames(typeof(ImportType)))) : NotConnected;
            Program.Routes["ExcelAddin/AnalyzeData"] = c => Import(c, false);
            Program.Routes["ExcelAddin/ProcessData"] = c => Import(c, true);
            Program.Routes["ExcelAddin/ProcessDataWAttach"] = c => Import(c, true);
        }

        private static readonly (int, object) NotLoggedIn = (401, new ErrorModel("Session", "Not logged in"));
        private static readonly (int, object) NotConnected = (401, new ErrorModel("Session", "Not connected to a project"));

        private static Session SessionOf(HttpListenerContext c) =>
            Sessions.TryGetValue(c.Request.Headers["TDSessionID"] ?? "", out var session) ? session : null;

        /// <summary>Signs the user in and answers with the domains and projects held.</summary>
        private static (int, object) Login(HttpListenerContext c)
        {
            var user = c.Request.QueryString["userId"] ?? "";
            if (!Users.TryGetValue(user, out var password) || password != c.Request.QueryString["password"])
                return (401, new ErrorModel("Login", $"Wrong user id or password for <{user}>"));
            var sessionId = Guid.NewGuid().ToString("N");
            Sessions[sessionId] = new Session();
            c.Response.Headers["TDSessionID"] = sessionId;
            return (200, Projects.Select(p => new { p.Domain, Project = p.Name }));
        }

        private static (int, object) Connect(HttpListenerContext c)
        {
            var session = SessionOf(c);
            if (session == null) return NotLoggedIn;
            string domain = c.Request.QueryString["domain"], name = c.Request.QueryString["project"];
            session.Project = Projects.FirstOrDefault(p => p.Domain == domain && p.Name == name);
            return session.Project != null ? (200, true) : (404, new ErrorModel("Connect", $"No project {domain}/{name}"));
        }

        private static (int, object) Disconnect(HttpListenerContext c)
        {
            var session = SessionOf(c);
            if (session == null) return NotLoggedIn;
            session.Project = null;
            return (200, true);
        }

        /// <summary>
        /// Reads the import data (JSON, or the rawData part of a multipart body whose other parts
        /// are the attachment files), checks its labels, analyses each row and, to process, imports it.
        /// </summary>
        private static (int, object) Import(HttpListenerContext c, bool process)
        {
            var session = SessionOf(c);
            if (session?.Project == null) return NotConnected;
            var body = Program.Body(c);
            var json = Encoding.UTF8.GetString(body);
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            if ((c.Request.ContentType ?? "").StartsWith("multipart/form-data"))
            {
                foreach (var part in Multipart(body, c.Request.ContentType))
                {
                    if (part.FileName != null) files[part.FileName] = part.Data;
                    else if (part.Name == "rawData") json = Encoding.UTF8.GetString(part.Data);
                }
            }
            ImportData data = null;
            try { data = JsonConvert.DeserializeObject<ImportData>(json); }
            catch (JsonException ex) { return (400, new ErrorModel("ImportData", "The import data can't be read", ex.Message, new List<string> { ex.Message })); }
            if (data == null) return (400, new ErrorModel("ImportData", "No import data", "", new List<string>()));
            var error = CheckLabels(data);
            if (error != null) return (400, error);
            Analyze(session.Project, data);
            if (process) Apply(session.Project, data, files);
            return (200, data);
        }

        private static ErrorModel CheckLabels(ImportData data)
        {
            var requirement = data.Type == ImportType.Requirement;
            var fields = requirement ? RequirementFields : TestFields;
            var others = requirement ? TestFields : RequirementFields;
            var error = new ErrorModel("FieldLabels", "The column labels don't match the project's fields");
            if (!data.BaseFieldLabels.Any(l => l.Name == fields[0])) error.AddMessage($"No column <{fields[0]}>");
            foreach (var label in data.BaseFieldLabels.Where(l => !fields.Contains(l.Name)))
                error.AddMessage($"Column {label.ExcelColumn}: no field <{label.Name}>");
            foreach (var label in data.SubEntityFieldLabels.Where(l => requirement || !StepFields.Contains(l.Name)))
                error.AddMessage($"Column {label.ExcelColumn}: no step field <{label.Name}>");
            foreach (var label in data.CoverageFieldLabels.Where(l => !others.Contains(l.Name)))
                error.AddMessage($"Column {label.ExcelColumn}: no coverage field <{label.Name}>");
            foreach (var label in data.TRCFieldLabels.Where(l => !requirement || !RequirementFields.Contains(l.Name)))
                error.AddMessage($"Column {label.ExcelColumn}: no trace field <{label.Name}>");
            return error.AdditionalMessages == null ? null : error;
        }

        /// <summary>
        /// Decides for each row from what the project holds: insert a row whose name is new, update
        /// one that changes what is held, skip one that changes nothing. A row without a name, with
        /// a name used on an earlier row, with a value not in its list, or linking to entities that
        /// aren't there, fails.
        /// </summary>
        private static void Analyze(Project project, ImportData data)
        {
            var requirement = data.Type == ImportType.Requirement;
            var held = requirement ? project.Requirements : project.Tests;
            var others = requirement ? project.Tests : project.Requirements;
            var key = (requirement ? RequirementFields : TestFields)[0];
            var named = new Dictionary<string, ExcelBaseEntity>();
            foreach (var item in data.Items)
            {
                item.AnalyzeInfo.Clear();
                var name = Value(item.Fields, key);
                var ok = CheckValues(item, data.FixListCase);
                if (name.Length == 0) { item.AnalyzeInfo.Add($"No {key}"); ok = false; }
                else if (named.TryGetValue(name, out var first)) { item.AnalyzeInfo.Add($"{key} <{name}> is on row {first.ExcelRow} too"); ok = false; }
                else named[name] = item;
                foreach (var link in item.CoverageFields)
                    foreach (var target in Names(link.Value).Where(n => Find(others, link.Key, n).Count == 0))
                    { item.AnalyzeInfo.Add($"No {(requirement ? "test" : "requirement")} with {link.Key} <{target}> to cover"); ok = false; }
                foreach (var link in item.TRCFields)
                    foreach (var target in Names(link.Value).Where(n => Find(project.Requirements, link.Key, n).Count == 0 && !data.Items.Any(i => Value(i.Fields, link.Key) == n)))
                    { item.AnalyzeInfo.Add($"No requirement with {link.Key} <{target}> to trace to"); ok = false; }

                var entity = name.Length == 0 ? null : held.FirstOrDefault(e => Value(e.Fields, key) == name);
                item.SystemId = entity?.Id.ToString() ?? "";
                item.ImportOperation = entity == null ? ImportOperation.Create : Changed(project, data, item, entity) ? ImportOperation.Update : ImportOperation.Skip;
                for (int i = 0; i < item.SubEntities.Count; i++)
                {
                    var step = entity?.Steps.ElementAtOrDefault(i);
                    item.SubEntities[i].SystemId = step?.Id.ToString() ?? "";
                    item.SubEntities[i].ImportOperation = step == null ? ImportOperation.Create : FieldsChanged(step, item.SubEntities[i]) ? ImportOperation.Update : ImportOperation.Skip;
                    item.SubEntities[i].AnalyzeSuccess = ok;
                }
                item.AnalyzeSuccess = ok;
            }
        }

        /// <summary>A list value must be one of the list's; with fixListCase its case is mended.</summary>
        private static bool CheckValues(ExcelBaseEntity item, bool fixListCase)
        {
            var ok = true;
            foreach (var field in item.Fields.Keys.Where(f => Lists.ContainsKey(f) && item.Fields[f].Length > 0).ToList())
            {
                var value = item.Fields[field];
                if (Lists[field].Contains(value)) continue;
                var listed = Lists[field].FirstOrDefault(v => v.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (listed != null && fixListCase)
                {
                    item.Fields[field] = listed;
                    item.AnalyzeInfo.Add($"{field} <{value}> taken as <{listed}>");
                }
                else
                {
                    item.AnalyzeInfo.Add($"{field} <{value}> is not in the list: {string.Join(", ", Lists[field])}");
                    ok = false;
                }
            }
            return ok;
        }

        private static bool FieldsChanged(Entity entity, ExcelBaseEntity item) =>
            item.Fields.Any(f => Value(entity.Fields, f.Key) != f.Value);

        private static bool Changed(Project project, ImportData data, ExcelBaseEntity item, Entity entity)
        {
            var others = data.Type == ImportType.Requirement ? project.Tests : project.Requirements;
            return FieldsChanged(entity, item)
                || item.SubEntities.Count > entity.Steps.Count
                || item.SubEntities.Where((s, i) => FieldsChanged(entity.Steps[i], s)).Any()
                || item.CoverageFields.Any(l => Names(l.Value).SelectMany(n => Find(others, l.Key, n)).Any(t => !entity.Coverage.Contains(t.Id)))
                || item.TRCFields.Any(l => Names(l.Value).Any(n => !Find(project.Requirements, l.Key, n).Any(t => entity.Traces.Contains(t.Id))))
                || item.AttachmentFiles.Any(f => !entity.Attachments.ContainsKey(FileName(data, f)));
        }

        /// <summary>Creates or updates the rows that passed analysis, then links them.</summary>
        private static void Apply(Project project, ImportData data, Dictionary<string, byte[]> files)
        {
            var requirement = data.Type == ImportType.Requirement;
            var held = requirement ? project.Requirements : project.Tests;
            var others = requirement ? project.Tests : project.Requirements;
            foreach (var item in data.Items)
            {
                item.ImportInfo.Clear();
                item.ImportSuccess = item.AnalyzeSuccess;
                if (!item.AnalyzeSuccess)
                {
                    item.ImportInfo.AddRange(item.AnalyzeInfo.Select(info => "Not imported: " + info));
                    continue;
                }
                var entity = held.FirstOrDefault(e => e.Id.ToString() == item.SystemId);
                if (entity == null) held.Add(entity = new Entity { Id = ++project.LastId });
                item.SystemId = entity.Id.ToString();
                foreach (var field in item.Fields) entity.Fields[field.Key] = field.Value;
                for (int i = 0; i < item.SubEntities.Count; i++)
                {
                    if (i == entity.Steps.Count) entity.Steps.Add(new Entity { Id = ++project.LastId, Fields = { ["Step Name"] = $"Step {i + 1}" } });
                    foreach (var field in item.SubEntities[i].Fields) entity.Steps[i].Fields[field.Key] = field.Value;
                    item.SubEntities[i].SystemId = entity.Steps[i].Id.ToString();
                    item.SubEntities[i].ImportSuccess = true;
                }
                foreach (var path in item.AttachmentFiles)
                {
                    var fileName = FileName(data, path);
                    if (!files.TryGetValue(fileName, out var content))
                        item.ImportInfo.Add($"Attachment <{fileName}> was not sent");
                    else if (entity.Attachments.ContainsKey(fileName))
                        entity.Attachments[fileName] = content;
                    else
                    {
                        entity.Attachments[fileName] = content;
                        item.ImportInfo.Add($"Attachment <{fileName}> added");
                    }
                }
            }
            foreach (var item in data.Items.Where(i => i.ImportSuccess))
            {
                var entity = held.First(e => e.Id.ToString() == item.SystemId);
                foreach (var target in item.CoverageFields.SelectMany(l => Names(l.Value).SelectMany(n => Find(others, l.Key, n))))
                {
                    if (!entity.Coverage.Contains(target.Id)) entity.Coverage.Add(target.Id);
                    if (!target.Coverage.Contains(entity.Id)) target.Coverage.Add(entity.Id);
                }
                foreach (var target in item.TRCFields.SelectMany(l => Names(l.Value).SelectMany(n => Find(project.Requirements, l.Key, n))))
                    if (!entity.Traces.Contains(target.Id)) entity.Traces.Add(target.Id);
            }
        }

        private static string Value(Dictionary<string, string> fields, string field) =>
            fields.TryGetValue(field, out var value) && value != null ? value : "";

        /// <summary>The names in a link cell: one a line, or separated by ';'.</summary>
        private static IEnumerable<string> Names(string value) =>
            (value ?? "").Split('\n', ';').Select(n => n.Trim()).Where(n => n.Length > 0);

        private static List<Entity> Find(IEnumerable<Entity> entities, string field, string value) =>
            entities.Where(e => Value(e.Fields, field) == value).ToList();

        private static string FileName(ImportData data, string sourcePath) =>
            data.Attachments.FirstOrDefault(a => a.SourceFullPath.Equals(sourcePath, StringComparison.OrdinalIgnoreCase))?.FileName ?? sourcePath;

        /// <summary>The parts of a multipart/form-data body: name, file name (null for a plain field), content.</summary>
        private static IEnumerable<(string Name, string FileName, byte[] Data)> Multipart(byte[] body, string contentType)
        {
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Split(';')[0].Trim('"'));
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            for (var at = IndexOf(body, boundary, 0); at >= 0;)
            {
                var start = at + boundary.Length + 2;
                var next = IndexOf(body, boundary, start);
                if (next < 0) yield break;
                var dataStart = IndexOf(body, headerEnd, start) + headerEnd.Length;
                var headers = Encoding.UTF8.GetString(body, start, dataStart - start);
                var fileName = Regex.Match(headers, @"filename=""?([^"";\r\n]+)");
                yield return (Regex.Match(headers, @"\bname=""?([^"";\r\n]+)").Groups[1].Value,
                    fileName.Success ? fileName.Groups[1].Value : null,
                    body.Skip(dataStart).Take(next - 2 - dataStart).ToArray());
                at = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] find, int from)
        {
            for (int i = from; i <= data.Length - find.Length; i++)
            {
                int j = 0;
                while (j < find.Length && data[i + j] == find[j]) j++;
                if (j == find.Length) return i;
            }
            return -1;
        }
    }
}
