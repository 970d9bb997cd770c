// A stand-in for the product's web API, which cannot be had here. It answers every call that
// EvveLio.Client and ALTANIXClient make: POST /<endpoint> with a JSON body holding "auth" and the
// request's fields; the reply is {"result": ..., "error": {code, message}}. State is kept in memory,
// uploaded data lives in the S3 stand-in, and the licence answers are always those of an unpaid
// trial device.
// Run: mono ApiServer.exe --port 18080 --s3 http://127.0.0.1:18081 [--bucket NAME]
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    class ApiException : Exception
    {
        public long Code;
        public ApiException(long code, string message) : base(message) { Code = code; }
    }

    class FileVersion
    {
        public int version;
        public string checksum, sighash, deltaKey, baseChecksum, backupId;
        public long size;
        public DateTime created = DateTime.Now;
        public string DataKey { get { return checksum + "." + sighash; } }
    }

    class Node
    {
        public string id = Guid.NewGuid().ToString("N"), parent, name, dataset;
        public Account owner;
        public bool folder;
        public string state = "active";
        public DateTime modified = DateTime.Now;
        public List<FileVersion> versions = new List<FileVersion>();
        public FileVersion Latest { get { return versions.LastOrDefault(); } }
    }

    class Account
    {
        public string token, deviceId, deviceName, deviceType = "desktop", appVersion, lastIp;
        public long userId;
        public DateTime firstSeen = DateTime.Now;
        public Node deviceRoot, syncRoot;
        public Dictionary<string, JObject> backups = new Dictionary<string, JObject>();
        public List<JObject> events = new List<JObject>();
        public List<JObject> drives = new List<JObject>();
        public List<string> riskFiles = new List<string>();
        public List<JToken> debug = new List<JToken>();
    }

    static class Program
    {
        const long TRIAL_SPACE = 5368709120; // 5 GB
        static readonly object Lock = new object();
        static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        static readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        static readonly Dictionary<string, long> dataKeys = new Dictionary<string, long>();
        static readonly Dictionary<string, Func<Account, JObject, object>> handlers = new Dictionary<string, Func<Account, JObject, object>>();
        static AmazonS3Client s3;
        static string s3Url, bucket = "backup-uploads";
        static double lastMicrotime;
        static long nextUserId = 1, nextDriveId = 1;

        static void Main(string[] args)
        {
            int port = 18080;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--s3") s3Url = args[i + 1];
                if (args[i] == "--bucket") bucket = args[i + 1];
            }
            if (s3Url == null) { Console.Error.WriteLine("usage: ApiServer.exe --port P --s3 URL [--bucket NAME]"); Environment.Exit(2); }
            s3 = new AmazonS3Client(new BasicAWSCredentials("standin", "standin"),
                new AmazonS3Config() { ServiceURL = s3Url, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
            try { s3.PutBucket(new PutBucketRequest() { BucketName = bucket }); }
            catch (AmazonS3Exception e) when (e.ErrorCode == "BucketAlreadyOwnedByYou" || e.ErrorCode == "BucketAlreadyExists") { }
            Register();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("API stand-in on 127.0.0.1:" + port + ", S3 " + s3Url + ", bucket " + bucket);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            object result = null, error = null;
            string endPoint = ctx.Request.Url.AbsolutePath.Trim('/');
            try
            {
                string text;
                using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                JObject body = String.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                body["remote_address"] = ctx.Request.RemoteEndPoint.Address.ToString();
                Func<Account, JObject, object> handler;
                lock (Lock)
                {
                    if (!handlers.TryGetValue(endPoint, out handler)) throw new ApiException(404, "unknown endpoint: " + endPoint);
                    result = handler(endPoint == "auth/token" ? null : AccountFor(body), body);
                }
            }
            catch (ApiException e) { error = Err(e.Code, e.Message); }
            catch (Exception e) { error = Err(500, e.Message); }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + endPoint + (error != null ? " -> " + JsonConvert.SerializeObject(error) : ""));
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { result = result, error = error }));
            try
            {
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        static object Err(long code, string message) { return new { code = code, message = message }; }
        static object Ok() { return Err(200, ""); }

        /// <summary>Any token is an account: the first call with a new token makes one.</summary>
        static Account AccountFor(JObject body)
        {
            string token = (string)body.SelectToken("auth.token") ?? "";
            Account a;
            if (!accounts.TryGetValue(token, out a)) a = NewAccount(token, null);
            return a;
        }

        static Account NewAccount(string token, string deviceId)
        {
            Account a = new Account() { token = token, deviceId = deviceId ?? Guid.NewGuid().ToString("N"), userId = nextUserId++ };
            a.deviceRoot = AddNode(a, null, "", "backup", true);
            a.syncRoot = AddNode(a, null, "", "sync", true);
            accounts[token] = a;
            return a;
        }

        static Node AddNode(Account a, Node parent, string name, string dataset, bool folder)
        {
            Node n = new Node() { owner = a, parent = parent == null ? null : parent.id, name = name, dataset = dataset, folder = folder };
            nodes[n.id] = n;
            return n;
        }

        static Node Find(Account a, string id, bool? folder = null)
        {
            Node n;
            if (id == null || !nodes.TryGetValue(id, out n) || n.owner != a || (folder.HasValue && n.folder != folder.Value))
                throw new ApiException(404, "unknown resource: " + id);
            return n;
        }

        static Node TryFind(Account a, string id, bool folder)
        {
            try { return Find(a, id, folder); } catch (ApiException) { return null; }
        }

        static double Microtime()
        {
            double t = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            lastMicrotime = t > lastMicrotime ? t : lastMicrotime + 0.000001;
            return lastMicrotime;
        }

        /// <summary>Changes in the sync dataset go to the account's change log.</summary>
        static bool AddEvent(Node n, string eventType)
        {
            n.modified = DateTime.Now;
            if (n.dataset != "sync") return false;
            FileVersion v = n.Latest;
            n.owner.events.Add(JObject.FromObject(new
            {
                current_state = n.state, event_type = eventType, file_size = v == null ? 0 : v.size, microtime = Microtime(),
                event_time = DateTime.Now, parent_resource = n.parent, resource_id = n.id, version = v == null ? 0 : v.version,
                checksum = v == null ? null : v.checksum, resource_type = n.folder ? "folder" : "file", resource_name = n.name, source_id = n.owner.deviceId
            }));
            return true;
        }

        static object FileDetail(Node n)
        {
            FileVersion v = n.Latest;
            return new { resource_id = n.id, parent_resource = n.parent, filename = n.name, size = v.size, checksum = v.checksum, version = v.version, modified = n.modified, state = n.state };
        }

        static object FolderDetail(Node n)
        {
            return new { resource_id = n.id, parent_resource = n.parent, folder_name = n.name, state = n.state };
        }

        static IEnumerable<Node> Children(Node parent) { return nodes.Values.Where(n => n.parent == parent.id); }

        static IEnumerable<Node> Subtree(Node parent) { return Children(parent).ToList().SelectMany(c => new[] { c }.Concat(Subtree(c))); }

        static long Used(Account a, string dataset, bool count)
        {
            return nodes.Values.Where(n => n.owner == a && !n.folder && n.state == "active" && (dataset == null || n.dataset == dataset))
                .Sum(n => count ? 1 : n.Latest.size);
        }

        /// <summary>A data key is known once completed, or once its object is in S3 (a delta is never completed).</summary>
        static bool HasData(string key)
        {
            if (dataKeys.ContainsKey(key)) return true;
            try { dataKeys[key] = s3.GetObjectMetadata(bucket, key).ContentLength; return true; }
            catch (AmazonS3Exception) { return false; }
        }

        static string Link(string key)
        {
            return s3.GetPreSignedURL(new GetPreSignedUrlRequest()
            {
                BucketName = bucket, Key = key, Verb = HttpVerb.GET, Expires = DateTime.UtcNow.AddHours(1),
                Protocol = s3Url.StartsWith("https") ? Protocol.HTTPS : Protocol.HTTP
            });
        }

        /// <summary>
        /// The key of the whole data of a version. A version stored as a delta is rebuilt once
        /// from its base with rdiff and stored under its own key.
        /// </summary>
        static string FullKey(Node n, FileVersion v)
        {
            if (dataKeys.ContainsKey(v.DataKey)) return v.DataKey;
            FileVersion baseVersion = n.versions.TakeWhile(x => x != v).LastOrDefault(x => x.checksum == v.baseChecksum);
            if (v.deltaKey == null || baseVersion == null) throw new ApiException(404, "no data for version " + v.version);
            string dir = Path.Combine(Path.GetTempPath(), "apistandin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                s3.GetObject(bucket, FullKey(n, baseVersion)).WriteResponseStreamToFile(Path.Combine(dir, "base"));
                s3.GetObject(bucket, v.deltaKey).WriteResponseStreamToFile(Path.Combine(dir, "delta"));
                using (Process p = Process.Start(new ProcessStartInfo("rdiff", "patch base delta out") { WorkingDirectory = dir, UseShellExecute = false }))
                    p.WaitForExit();
                string outFile = Path.Combine(dir, "out");
                if (!File.Exists(outFile)) throw new ApiException(500, "could not rebuild version " + v.version);
                s3.PutObject(new PutObjectRequest() { BucketName = bucket, Key = v.DataKey, FilePath = outFile });
                dataKeys[v.DataKey] = new FileInfo(outFile).Length;
                return v.DataKey;
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>Folder create: walks (and makes) the known path, then the subfolder tree.</summary>
        static Node Child(Node parent, string name, string dataset, out bool created)
        {
            Node n = Children(parent).FirstOrDefault(c => c.folder && c.state == "active" && c.name == name);
            created = n == null;
            if (created) { n = AddNode(parent.owner, parent, name, dataset, true); AddEvent(n, "create"); }
            return n;
        }

        static object CreateItem(Node n, string path, bool created)
        {
            return new { path = path, operation_result = created ? "success" : "nochange", resource_id = n.id, parent_resource = n.parent, error = Ok(), folder_name = n.name, sync_event_registered = n.dataset == "sync" };
        }

        static void CreateSubFolders(Node parent, string parentPath, JToken folders, string dataset, List<object> results, string sep)
        {
            foreach (JToken f in folders ?? new JArray())
            {
                bool created;
                Node n = Child(parent, (string)f["folder_name"], dataset, out created);
                string path = parentPath + sep + n.name;
                results.Add(CreateItem(n, path, created));
                CreateSubFolders(n, path, f["folders"], dataset, results, sep);
            }
        }

        static void Register()
        {
            handlers["auth/token"] = (a, b) => new { token = NewAccount(Guid.NewGuid().ToString("N"), (string)b["device_id"]).token };
            handlers["grid/ping"] = (a, b) => new { timestamp = (long)Microtime() };
            handlers["device/poll"] = (a, b) =>
            {
                string ip = (string)b["remote_address"], last = a.lastIp ?? ip;
                a.appVersion = (string)b["app_version"]; a.lastIp = ip;
                return new { connecting_ip = ip, last_ip = last };
            };
            handlers["device/roots"] = (a, b) => new { device_root = a.deviceRoot.id, sync_root = a.syncRoot.id };
            handlers["device/update"] = (a, b) =>
            {
                a.deviceName = (string)b["device_name"]; a.deviceType = (string)b["device_type"]; a.appVersion = (string)b["app_version"];
                return new { success = true };
            };
            handlers["account/devices"] = (a, b) => new { devices = new[] { new { device_id = a.deviceId, device_name = a.deviceName, device_type = a.deviceType } } };
            handlers["account/details"] = (a, b) => new { created = a.firstSeen, sub_accounts = 0, devices = 1, currency = "USD", discount = 0, renewal_dicount = 0 };
            // Licence answers: an unpaid trial device, always.
            handlers["device/licence"] = (a, b) => new
            {
                expiry_date = a.firstSeen.AddDays(14), licence_id = 0, licence_type = "trial", space_allocated = TRIAL_SPACE,
                unlimited = false, licence_display = "Trial", primary_device = true, powered_by = ""
            };
            handlers["account/licence"] = (a, b) => new
            {
                sync_space = 0, allow_network_drives = false, allow_external_drives = false, business_account = false,
                restricted_size_limit = 1073741824, active_subscription = false, restricted_upload_size = true,
                upload_size_limit = TRIAL_SPACE, account_deleted = false, show_complete_report = false, auto_video_backup = false,
                upgrades = new object[0]
            };
            handlers["device/usage"] = (a, b) => new { backup_bytes_stored = Used(a, "backup", false), backup_files_stored = Used(a, "backup", true), sync_bytes_stored = Used(a, "sync", false) };
            handlers["account/usage"] = (a, b) => new { bytes_stored = Used(a, null, false), files_stored = Used(a, null, true) };
            handlers["drive/list"] = (a, b) => new { drives = a.drives.Select(d => new { unique_id = d["unique_id"], name = d["name"], licenced = false }), max_external = 0 };
            handlers["drive/create"] = (a, b) =>
            {
                JObject d = a.drives.FirstOrDefault(x => (string)x["unique_id"] == (string)b["unique_id"]);
                if (d == null) { d = (JObject)b.DeepClone(); d.Remove("auth"); d.Remove("remote_address"); d["drive_id"] = nextDriveId++; a.drives.Add(d); }
                return new { drive_id = (long)d["drive_id"] };
            };
            handlers["device/riskfiles"] = (a, b) => { a.riskFiles.Add((string)b["files"]); return new { files_recorded = a.riskFiles.Count }; };
            handlers["device/debug"] = (a, b) => { a.debug.AddRange(b["keys"] ?? new JArray()); return new { keys_recorded = a.debug.Count }; };

            handlers["backup/initiate"] = (a, b) =>
            {
                string id = (string)b["backup_id"] ?? Guid.NewGuid().ToString("N");
                a.backups[id] = new JObject() { ["backup_type"] = b["backup_type"], ["backup_status"] = "initiated", ["started"] = DateTime.Now };
                return new { success = true, backup_id = id };
            };
            handlers["backup/state"] = (a, b) =>
            {
                JObject backup;
                if (!a.backups.TryGetValue((string)b["backup_id"] ?? "", out backup)) throw new ApiException(404, "unknown backup: " + b["backup_id"]);
                foreach (string k in new[] { "backup_status", "percent", "comment", "added_files", "added_folders", "changed_files", "changed_folders" }) backup[k] = b[k];
                return new { success = true };
            };

            handlers["upload/credentials"] = (a, b) => new { upload_bucket = bucket, key_id = "standin", secret_key = "standin", token = "standin", expiry = DateTime.Now.AddHours(12) };
            handlers["file/datacheck"] = (a, b) => new { check_results = b["datakeys"].Select(k => new { datakey = (string)k, found = dataKeys.ContainsKey((string)k) }) };
            // A data key is recorded once its object is found in the S3 stand-in.
            handlers["upload/complete"] = (a, b) => new
            {
                upload_results = b["uploads"].Select(u =>
                {
                    string key = (string)u["datakey"];
                    try
                    {
                        dataKeys[key] = s3.GetObjectMetadata(String.IsNullOrEmpty((string)u["bucket"]) ? bucket : (string)u["bucket"], key).ContentLength;
                        return new { datakey = key, operation_result = "success", error = Ok() };
                    }
                    catch (AmazonS3Exception) { return new { datakey = key, operation_result = "fail", error = Err(404, "no uploaded data for " + key) }; }
                }).ToList()
            };

            handlers["folder/create"] = (a, b) =>
            {
                string dataset = (string)b["dataset"] ?? "backup";
                string sep = (string)b["directory_separator"] ?? "\\";
                List<object> results = new List<object>();
                foreach (JToken p in b["paths"] ?? new JArray())
                {
                    // The known path is a local folder path (or "{source:DEVICE}\<local path>"):
                    // its folders are found, or made, by name under the dataset's root.
                    string path = ((string)p["path"] ?? "").TrimEnd('\\', '/');
                    Node current = dataset == "sync" ? a.syncRoot : a.deviceRoot;
                    int start = path.StartsWith("{") ? path.IndexOf('}') + 1 : 0;
                    foreach (Match part in Regex.Matches(path.Substring(start), @"[^\\/]+"))
                    {
                        bool created;
                        current = Child(current, part.Value, dataset, out created);
                        if (created) results.Add(CreateItem(current, path.Substring(0, start + part.Index + part.Length), true));
                    }
                    CreateSubFolders(current, path, p["folders"], dataset, results, sep);
                }
                return new { paths = results };
            };
            handlers["folder/resources"] = (a, b) =>
            {
                Node folder = Find(a, (string)b["folder_id"], true);
                List<Node> children = Children(folder).ToList();
                return new
                {
                    folders = (bool?)b["exclude_folders"] == true ? null : children.Where(n => n.folder).Select(FolderDetail).ToList(),
                    files = (bool?)b["exclude_files"] == true ? null : children.Where(n => !n.folder).Select(FileDetail).ToList()
                };
            };
            handlers["folder/details"] = (a, b) => new { folder_data = b["resource_ids"].Select(id => FolderDetail(Find(a, (string)id, true))).ToList() };
            handlers["file/details"] = (a, b) => new { file_data = b["resource_ids"].Select(id => FileDetail(Find(a, (string)id, false))).ToList() };

            handlers["file/store"] = (a, b) => new
            {
                files = b["files"].Select(f =>
                {
                    string ikey = (string)f["ikey"], name = (string)f["filename"], key = f["checksum"] + "." + f["sighash"];
                    Node parent = TryFind(a, (string)f["parent_resource"], true);
                    if (parent == null) return new { ikey = ikey, resource_id = (string)null, operation_result = "fail", error = Err(404, "unknown parent folder") };
                    Node existing = Children(parent).FirstOrDefault(n => !n.folder && n.state == "active" && n.name == name);
                    if (existing != null) return new { ikey = ikey, resource_id = existing.id, operation_result = "fail", error = Err(412, "file exists") };
                    if (!dataKeys.ContainsKey(key)) return new { ikey = ikey, resource_id = (string)null, operation_result = "fail", error = Err(404, "no data for " + key) };
                    if (Used(a, null, false) + (long)f["size"] > TRIAL_SPACE) return new { ikey = ikey, resource_id = (string)null, operation_result = "fail", error = Err(413, "out of space") };
                    Node n2 = AddNode(a, parent, name, parent.dataset, false);
                    n2.versions.Add(new FileVersion() { version = 1, checksum = (string)f["checksum"], sighash = (string)f["sighash"], size = (long)f["size"], backupId = (string)f["backup_id"] });
                    AddEvent(n2, "create");
                    return new { ikey = ikey, resource_id = n2.id, operation_result = "success", error = Ok() };
                }).ToList()
            };
            handlers["file/version"] = (a, b) => new
            {
                files = b["files"].Select(f =>
                {
                    string ikey = (string)f["ikey"];
                    Node n = TryFind(a, (string)f["resource_id"], false);
                    if (n == null) return new { ikey = ikey, resource_id = (string)f["resource_id"], operation_result = "fail", error = Err(404, "unknown file") };
                    FileVersion v = new FileVersion() { version = n.Latest.version + 1, checksum = (string)f["checksum"], sighash = (string)f["sighash"], size = (long)f["size"], backupId = (string)f["backup_id"] };
                    if (v.checksum == n.Latest.checksum && n.state == "active") return new { ikey = ikey, resource_id = n.id, operation_result = "nochange", error = Ok() };
                    if ((bool)f["is_delta"])
                    {
                        v.deltaKey = f["delta_checksum"] + "." + f["delta_sighash"];
                        v.baseChecksum = (string)f["existing_checksum"];
                        if (!n.versions.Any(x => x.checksum == v.baseChecksum)) return new { ikey = ikey, resource_id = n.id, operation_result = "fail", error = Err(409, "unknown base version") };
                    }
                    if (!HasData(v.deltaKey ?? v.DataKey)) return new { ikey = ikey, resource_id = n.id, operation_result = "fail", error = Err(404, "no data for " + (v.deltaKey ?? v.DataKey)) };
                    if (Used(a, null, false) - n.Latest.size + v.size > TRIAL_SPACE) return new { ikey = ikey, resource_id = n.id, operation_result = "fail", error = Err(413, "out of space") };
                    n.versions.Add(v);
                    n.state = "active";
                    AddEvent(n, "update");
                    return new { ikey = ikey, resource_id = n.id, operation_result = "success", error = Ok() };
                }).ToList()
            };
            handlers["file/download"] = (a, b) => new
            {
                download_links = b["resource_ids"].Select(id =>
                {
                    Node n = Find(a, (string)id, false);
                    return new { resource_id = n.id, link = Link(FullKey(n, n.Latest)), link_expiry = DateTime.Now.AddHours(1), checksum = n.Latest.checksum, size = n.Latest.size, error = Ok() };
                }).ToList()
            };
            // The delta link turns the version the caller holds (checksum) into the latest one.
            handlers["file/delta"] = (a, b) => new
            {
                download_links = b["resources"].Select(r =>
                {
                    Node n = Find(a, (string)r["resource_id"], false);
                    FileVersion v = n.Latest;
                    bool ok = v.deltaKey != null && v.baseChecksum == (string)r["checksum"];
                    return new { resource_id = n.id, link = ok ? Link(v.deltaKey) : null, expiry = DateTime.Now.AddHours(1), checksum = v.checksum, size = v.size, error = ok ? Ok() : Err(404, "no delta from that version") };
                }).ToList()
            };
            handlers["file/remove"] = (a, b) => Remove(a, b, "files", false);
            handlers["folder/remove"] = (a, b) => Remove(a, b, "folders", true);
            handlers["file/rename"] = (a, b) => Rename(a, b, "files", false);
            handlers["folder/rename"] = (a, b) => Rename(a, b, "folders", true);
            handlers["sync/changes"] = (a, b) =>
            {
                double last = (double?)b["last_check"] ?? 0;
                long limit = (long?)b["limit"] ?? 250;
                return new { events = a.events.Where(e => (double)e["microtime"] > last).Take((int)limit).ToList(), microtime = Microtime() };
            };
        }

        static object Remove(Account a, JObject b, string listName, bool folder)
        {
            bool registered = false;
            var items = b[listName].Select(item =>
            {
                Node n = TryFind(a, (string)item["resource_id"], folder);
                if (n == null || n.parent == null) return new { resource_id = (string)item["resource_id"], operation_result = "fail", error = Err(404, "unknown resource"), servertime = (long)Microtime() };
                n.state = "deleted";
                foreach (Node inside in Subtree(n)) inside.state = "deleted";
                registered |= AddEvent(n, "remove");
                return new { resource_id = n.id, operation_result = "success", error = Ok(), servertime = (long)Microtime() };
            }).ToList();
            JObject result = new JObject() { [listName] = JArray.FromObject(items), ["sync_event_registered"] = registered };
            return result;
        }

        static object Rename(Account a, JObject b, string listName, bool folder)
        {
            var items = b[listName].Select(item =>
            {
                Node n = TryFind(a, (string)item["resource_id"], folder);
                if (n == null || n.parent == null) return new { resource_id = (string)item["resource_id"], operation_result = "fail", error = Err(404, "unknown resource") };
                if (n.name == (string)item["new_name"]) return new { resource_id = n.id, operation_result = "nochange", error = Ok() };
                n.name = (string)item["new_name"];
                AddEvent(n, "rename");
                return new { resource_id = n.id, operation_result = "success", error = Ok() };
            }).ToList();
            return new JObject() { [listName] = JArray.FromObject(items) };
        }
    }
}
