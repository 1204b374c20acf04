// Stand-in for the AgiliProve server's ALM engine calls (api/AlmIntegration/*): the ping that hands
// out the session key (encoded with the code's own SimpleEncode), signatures with their entity hashes,
// the lifecycle of an entity's signatures, user locks, folder structures, user preferences, audits,
// procedure runs and the e-mail queue, all kept in memory. It never grants a login licence.
// Options: --admin USER and --folders NAME=Root/Child|Root/Other, each as often as needed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace AgiliProveServer
{
    public class Signature
    {
        public string Id, Puid, EntityType, EntityId, EntityName, UserId, UserFullName, Meaning, Hash, SigHash, SigExclude;
        public bool Active;
        public DateTime DateApplied;
    }

    /// <summary>An entity's lifecycle event other than signing: a deactivation or a failed attempt.</summary>
    public class LifecycleEvent
    {
        public string Puid, EntityType, EntityId, User, Type, Description;
        public DateTime Date;
    }

    public static class AlmIntegrationApi
    {
        public static readonly List<Signature> Signatures = new List<Signature>();
        public static readonly List<LifecycleEvent> Lifecycle = new List<LifecycleEvent>();
        public static readonly HashSet<string> LockedUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly HashSet<string> Admins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, string[]> FolderStructures = new Dictionary<string, string[]>();
        public static readonly Dictionary<string, string> Preferences = new Dictionary<string, string>();
        public static readonly List<(string Call, string User, JToken Data)> Audits = new List<(string, string, JToken)>();
        public static readonly List<JObject> ProcRuns = new List<JObject>();
        public static readonly List<(string To, string Cc, JObject Item)> EmailQueue = new List<(string, string, JObject)>();
        private static readonly HashSet<string> Keys = new HashSet<string>();

        public static void Register(string[] args)
        {
            foreach (var list in new System.Collections.IList[] { Signatures, Lifecycle, ProcRuns, EmailQueue, Audits }) list.Clear();
            LockedUsers.Clear(); Admins.Clear(); FolderStructures.Clear(); Preferences.Clear(); Keys.Clear();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--admin") Admins.Add(args[++i]);
                else if (args[i] == "--folders")
                {
                    var folders = args[++i].Split(new[] { '=' }, 2);
                    FolderStructures[folders[0]] = folders[1].Split('|');
                }
            }
            Program.Routes["AlmIntegration/Ping"] = c =>
            {
                var key = Guid.NewGuid().ToString("N");
                lock (Keys) Keys.Add(key);
                return (200, new { Message = "AgiliProve", Message2 = key.SimpleEncode("AgiliProve") });
            };
            Route("DoSignature", DoSignature);
            Route("HasSignature", (c, q) =>
            {
                var d = Json(c);
                return (200, SignaturesOf(q["puid"], (string)d["EntityType"], (string)d["EntityId"]).Any(s =>
                    (!(bool)d["Active"] || s.Active) && s.Meaning != (string)d["IgnoreMeaning"]
                    && (string.IsNullOrEmpty((string)d["SigningUser"]) || string.Equals(s.UserId, (string)d["SigningUser"], StringComparison.OrdinalIgnoreCase))));
            });
            Route("DeactivateSignatures", (c, q) => Deactivate(q, SignaturesOf(q["puid"], q["EntityType"], q["EntityId"]).Where(s => s.Active
                && s.Meaning != q["IgnoreMeaning"] && (string.IsNullOrEmpty(q["IncludeMeaning"]) || s.Meaning == q["IncludeMeaning"]))));
            Route("DeactivateSignature", (c, q) => Deactivate(q, Signatures.Where(s => s.Id == q["SigId"] && s.Active)));
            Route("VerifyEntitySigHashAgainstALM", (c, q) =>
            {
                var d = Json(c);
                var excluded = ((string)d["ExcludeMeanings"] ?? "").Split(',');
                var sigs = SignaturesOf(q["puid"], (string)d["EntityType"], (string)d["EntityId"]).Where(s => s.Active && !excluded.Contains(s.Meaning)).ToList();
                if ((bool)d["LastSigOnly"]) sigs = sigs.Skip(Math.Max(0, sigs.Count - 1)).ToList();
                var hash = Hash(d["entity"], (string)d["ExcludeFields"]);
                return (200, sigs.All(s => s.Hash == hash));
            });
            Route("FailedSignatureAttempt", (c, q) =>
            {
                var d = Json(c);
                lock (Lifecycle) Lifecycle.Add(new LifecycleEvent { Puid = q["puid"], EntityType = (string)d["EntityType"], EntityId = (string)d["EntityId"],
                    Date = DateTime.UtcNow, User = (string)d["SigningUser"], Type = "Failed Signature", Description = "Failed signature attempt" });
                return (200, true);
            });
            Route("GetSignatureLifecycleItems", (c, q) => (200, SignaturesOf(q["PUID"], q["AlmEntityType"], q["EntityId"])
                .Select(s => new LifecycleEvent { Date = s.DateApplied, User = s.UserId, Type = "Signature", Description = s.Meaning })
                .Concat(Lifecycle.Where(l => l.Puid == q["PUID"] && l.EntityType == q["AlmEntityType"] && l.EntityId == q["EntityId"]))
                .OrderBy(l => l.Date).ToList()));
            Route("IsUserLocked", (c, q) => (200, LockedUsers.Contains(q["UserId"] ?? "")));
            Route("LockUser", (c, q) => { lock (LockedUsers) return (200, LockedUsers.Add(Text(c))); });
            Route("IsUserAgiliProveAdmin", (c, q) => (200, Admins.Contains(q["UserId"] ?? "")));
            Route("GetFolderStructureNames", (c, q) => (200, FolderStructures.Keys.ToList()));
            Route("GetFolderStructure", (c, q) => FolderStructures.TryGetValue(q["name"] ?? "", out var paths)
                ? (200, new { Name = q["name"], ParentFolder = Folder(paths[0].Split('/')[0], paths.Select(p => p.Split('/')).ToList(), 1) })
                : (200, (object)null));
            Route("AuditProjectParams", (c, q) => Audit("AuditProjectParams", q, c));
            Route("AuditRunScript", (c, q) => Audit("AuditRunScript", q, c));
            Route("GetUserPreference", (c, q) => (200, Preferences.TryGetValue(PreferenceKey(q), out var value) ? value : null));
            Route("SetUserPreference", (c, q) => { lock (Preferences) Preferences[PreferenceKey(q)] = Text(c); return (200, true); });
            Route("RunAPProc", (c, q) =>
            {
                var proc = (JObject)Json(c);
                proc["Status"] = "Queued";
                lock (ProcRuns) ProcRuns.Add(proc);
                return (200, true);
            });
            Route("QueueEmail", (c, q) => { lock (EmailQueue) EmailQueue.Add((q["userIds"], q["ccUserIds"], (JObject)Json(c))); return (200, true); });
            Route("GetLoginLicense", (c, q) => (403, "No AgiliProve user licence is available for this user."));
            Route("ReturnLoginLicense", (c, q) => (200, true));
        }

        /// <summary>
        /// Adds a call that only a caller holding a key from Ping may make: its TDIntegration header is
        /// the key-encoded session text ("key~user~domain~project~…") and its length.
        /// </summary>
        private static void Route(string call, Func<HttpListenerContext, System.Collections.Specialized.NameValueCollection, (int, object)> handler)
        {
            Program.Routes["AlmIntegration/" + call] = c =>
            {
                var header = (c.Request.Headers["TDIntegration"] ?? "").Split('|')[0];
                bool known;
                lock (Keys) known = Keys.Any(k => header.SimpleDecode(k).StartsWith(k + "~"));
                return known ? handler(c, c.Request.QueryString) : (401, "Not connected: no valid TDIntegration key");
            };
        }

        private static string Text(HttpListenerContext c) => Encoding.UTF8.GetString(Program.Body(c));
        private static JToken Json(HttpListenerContext c) => JToken.Parse(Text(c));

        private static IEnumerable<Signature> SignaturesOf(string puid, string entityType, string entityId) =>
            Signatures.Where(s => s.Puid == puid && s.EntityType == entityType && s.EntityId == entityId);

        private static (int, object) DoSignature(HttpListenerContext c, System.Collections.Specialized.NameValueCollection q)
        {
            var d = Json(c);
            var sig = new Signature
            {
                Id = Guid.NewGuid().ToString("N"), Puid = q["puid"], Active = true, DateApplied = DateTime.UtcNow,
                EntityType = (string)d["EntityType"], EntityId = (string)d["EntityId"], EntityName = (string)d["EntityName"],
                UserId = (string)d["UserId"], UserFullName = (string)d["UserFullName"], Meaning = (string)d["Meaning"],
                SigExclude = (string)d["ExcludeFields"], Hash = Hash(d["entity"], (string)d["ExcludeFields"]),
            };
            sig.SigHash = Sha256(sig.Hash + sig.UserId + sig.Meaning + sig.DateApplied.ToString("o"));
            lock (Signatures) Signatures.Add(sig);
            return (200, SignaturesOf(sig.Puid, sig.EntityType, sig.EntityId).ToList());
        }

        private static (int, object) Deactivate(System.Collections.Specialized.NameValueCollection q, IEnumerable<Signature> which)
        {
            var list = which.ToList();
            foreach (var s in list)
            {
                s.Active = false;
                lock (Lifecycle) Lifecycle.Add(new LifecycleEvent { Puid = s.Puid, EntityType = s.EntityType, EntityId = s.EntityId,
                    Date = DateTime.UtcNow, User = q["UserId"], Type = "Signature Deactivated", Description = s.Meaning });
            }
            return (200, list);
        }

        /// <summary>The hash of a signed entity: its type, fields (by name, less the excluded ones), sub-entities, links and attachments.</summary>
        private static string Hash(JToken entity, string excludeFields)
        {
            var excluded = (excludeFields ?? "").Split(',');
            var sb = new StringBuilder();
            void Add(JToken e)
            {
                if (e == null || e.Type == JTokenType.Null) return;
                sb.Append((string)e["EntityType"]);
                foreach (var f in Items(e["Fields"]).Where(f => !excluded.Contains((string)f["SystemName"])).OrderBy(f => (string)f["SystemName"]))
                    sb.Append((string)f["SystemName"]).Append((string)f["UILabel"]).Append((string)f["Value"]);
                foreach (var s in Items(e["SubEntities"])) Add(s);
                foreach (var l in Items(e["LinkedItems"]).OrderBy(l => (string)l["LinkType"]).ThenBy(l => (string)l["Name"]))
                    sb.Append((string)l["LinkType"]).Append((string)l["EntityId"]).Append((string)l["Name"]);
                foreach (var a in Items(e["Attachments"]).OrderBy(a => (string)a["Name"])) sb.Append((string)a["Name"]);
            }
            Add(entity);
            return Sha256(sb.ToString());
        }

        /// <summary>A list as sent: plain, or as Json.NET writes it with type names ({"$type", "$values"}).</summary>
        private static IEnumerable<JToken> Items(JToken list) =>
            list is JArray a ? a : list is JObject o && o["$values"] is JArray v ? v : Enumerable.Empty<JToken>();

        private static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>A folder with the folders that the paths name below it (their parts from this depth on).</summary>
        private static object Folder(string name, List<string[]> paths, int depth) => new
        {
            Name = name,
            Children = paths.Where(p => p.Length > depth).GroupBy(p => p[depth])
                .Select(g => Folder(g.Key, g.ToList(), depth + 1)).ToList(),
        };

        private static (int, object) Audit(string call, System.Collections.Specialized.NameValueCollection q, HttpListenerContext c)
        {
            lock (Audits) Audits.Add((call, q["UserId"], Json(c)));
            return (200, true);
        }

        private static string PreferenceKey(System.Collections.Specialized.NameValueCollection q) =>
            string.Join("/", q["UserId"], q["Domain"], q["Project"], q["paramName"]).ToLowerInvariant();
    }
}
