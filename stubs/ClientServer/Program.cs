// Replacement for the web server the client talks to: it serves the two config XML documents, the one
// JSON handler (form fields "handle" + "action"), the recording and share-picture uploads and the paper
// resource files and course page, keeping users, records and uploads as JSON and plain files in a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ElpSimWan.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    public static class Program
    {
        // ClientServer.exe [prefix] [--data folder]
        public static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:8090/";
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else prefix = args[i];
            }
            using (var server = new Server(prefix, data, null))
            {
                Console.WriteLine("ClientServer on {0}, data in {1}", prefix, Path.GetFullPath(data));
                server.Run();
            }
        }

        // For in-process tests: serves on a background thread until disposed. Users, records and
        // uploads go to stateDir (default <dataDir>/state); the content is only read from dataDir.
        public static Server Start(string prefix, string dataDir, string stateDir = null)
        {
            var server = new Server(prefix, dataDir, stateDir);
            new Thread(server.Run) { IsBackground = true }.Start();
            return server;
        }
    }

    public partial class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _sync = new object();
        private readonly string _basePath, _data, _state, _freePaper;
        private readonly List<Package> _packages;
        private readonly List<TopicType> _topicTypes;
        private readonly List<Plan> _plans;
        private readonly List<Account> _accounts;
        private readonly List<PaperExamRecord> _exams;
        private readonly List<TopicRecord> _topicRecords;
        private readonly List<Feedback> _feedback;
        private readonly List<ClassTeacher> _classes;
        private readonly List<Schedule> _schedules;
        private readonly List<Guidance> _guidance;
        private readonly List<Course> _courses;
        private readonly List<ClassResult> _results;
        private readonly List<SpeakItem> _speakItems;
        private readonly List<ResultLock> _locks;
        private readonly List<TeacherMessage> _messages;

        public Server(string prefix, string dataDir, string stateDir)
        {
            if (!prefix.EndsWith("/")) prefix += "/";
            _data = Path.GetFullPath(dataDir);
            _state = Path.GetFullPath(stateDir ?? Path.Combine(dataDir, "state"));
            _basePath = new Uri(prefix.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath;
            _packages = Read<List<Package>>(Path.Combine(_data, "content", "packages.json"));
            _topicTypes = Read<List<TopicType>>(Path.Combine(_data, "content", "topictypes.json"));
            _plans = Read<List<Plan>>(Path.Combine(_data, "content", "studyplans.json"));
            _classes = Read<List<ClassTeacher>>(Path.Combine(_data, "content", "classes.json"));
            _schedules = Read<List<Schedule>>(Path.Combine(_data, "content", "schedules.json"));
            _guidance = Read<List<Guidance>>(Path.Combine(_data, "content", "guidance.json"));
            _courses = Read<List<Course>>(Path.Combine(_data, "content", "videos.json"));
            _freePaper = XElement.Load(Path.Combine(_data, "config", "app.xml")).Descendants()
                .First(e => (string)e.Attribute("name") == "FreePaperGD").Value.Trim();
            _accounts = Read<List<Account>>(Path.Combine(_state, "users.json"));
            _exams = Read<List<PaperExamRecord>>(Path.Combine(_state, "examrecords.json"));
            _topicRecords = Read<List<TopicRecord>>(Path.Combine(_state, "topicrecords.json"));
            _feedback = Read<List<Feedback>>(Path.Combine(_state, "feedback.json"));
            _results = Read<List<ClassResult>>(Path.Combine(_state, "classresults.json"));
            _speakItems = Read<List<SpeakItem>>(Path.Combine(_state, "speakitems.json"));
            _locks = Read<List<ResultLock>>(Path.Combine(_state, "locks.json"));
            _messages = Read<List<TeacherMessage>>(Path.Combine(_state, "teachermessages.json"));
            _listener.Prefixes.Add(prefix);
            _listener.Start();
        }

        // Test hook, not reachable over HTTP: gives a registered user a package, with the given
        // service pools or else the package's own.
        public void GivePackage(string userName, string resPackageId, params ServicePool[] pools)
        {
            lock (_sync)
            {
                var account = FindAccount(userName) ?? throw new ArgumentException("no user " + userName);
                var package = FindPackage(resPackageId) ?? throw new ArgumentException("no package " + resPackageId);
                if (pools.Length == 0)
                    pools = package.ServicePoolList.Select(s => new ServicePool { ServiceType = s.ServiceType, Value = s.Value }).ToArray();
                account.Packages.RemoveAll(p => p.ResPackageId == package.ResPackageId);
                account.Packages.Add(new ResourcePackage { ResPackageId = package.ResPackageId, ServicePoolList = pools.ToList() });
                SaveState();
            }
        }

        public void Run()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                try
                {
                    lock (_sync) Serve(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    ctx.Response.Abort();
                }
            }
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        private void Serve(HttpListenerContext ctx)
        {
            var rq = ctx.Request;
            string path = Uri.UnescapeDataString(rq.Url.AbsolutePath);
            path = path.Length > _basePath.Length ? path.Substring(_basePath.Length) : "";
            string baseUrl = rq.Url.GetLeftPart(UriPartial.Authority) + _basePath;
            string lower = path.ToLowerInvariant();
            switch (lower)
            {
                case "":
                case "config/app.xml":
                case "config/share.xml":
                    string xml = File.ReadAllText(Path.Combine(_data, "config", lower == "" ? "app.xml" : Path.GetFileName(lower)));
                    Send(ctx.Response, "text/xml; charset=utf-8", xml.Replace("{server}", baseUrl).Replace("{root}", baseUrl.TrimEnd('/')));
                    return;
                case "api/client":
                    Send(ctx.Response, HandleApi(Form.Read(rq), baseUrl));
                    return;
                case "upload/file":
                    Send(ctx.Response, UploadRecordings(Form.Read(rq)));
                    return;
                case "upload/img":
                    Send(ctx.Response, UploadSharePicture(Form.Read(rq)));
                    return;
                case "pages/course.html":
                    // The client keeps the page as a file, so the course of the ID query is filled in here.
                    var course = _courses.Find(v => v.Id == Form.Parse(rq.Url.Query.TrimStart('?'))["ID"]);
                    string page = File.ReadAllText(Path.Combine(_data, "www", "pages", "course.html"))
                        .Replace("{name}", WebUtility.HtmlEncode(course?.Name ?? "未找到课程"))
                        .Replace("{media}", course == null ? "" : baseUrl + course.Media);
                    Send(ctx.Response, "text/html; charset=utf-8", page);
                    return;
                case "sso":
                    // Browser pages go through here with the user's clientkey; there is no web login, so it only forwards.
                    string url = Form.Parse(rq.Url.Query.TrimStart('?'))["url"];
                    ctx.Response.Redirect(url != "" ? url : baseUrl + "pages/index.html");
                    ctx.Response.Close();
                    return;
            }
            // Static files: content under data/www, uploads under the state folder.
            var roots = path.StartsWith("uploads/", StringComparison.OrdinalIgnoreCase)
                ? new[] { _state, Path.Combine(_data, "www") } : new[] { Path.Combine(_data, "www") };
            string file = roots.Select(r => Path.Combine(r, path)).FirstOrDefault(File.Exists);
            if (file == null || path.Contains(".."))
                Send(ctx.Response, "text/plain", Encoding.UTF8.GetBytes("not found"), 404);
            else
                Send(ctx.Response, Mime(file), File.ReadAllBytes(file));
        }

        private JObject UploadRecordings(Form f)
        {
            string dir = Path.Combine(_state, "uploads", "record", Safe(f["mcode"]), Safe(f["paperId"]), DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            Directory.CreateDirectory(dir);
            foreach (var part in f.Files.Values)
                File.WriteAllBytes(Path.Combine(dir, Safe(part.Name)), part.Data);
            return new JObject { ["result"] = true };
        }

        // IsImgExist and UploadImg; picUrl is relative to the "uploads" server, this server's prefix.
        private JObject UploadSharePicture(Form f)
        {
            string user = Safe(f["userName"]), name = Safe(f["fileName"]);
            string file = Path.Combine(_state, "uploads", "share", user, name);
            var reply = new JObject { ["picUrl"] = "/uploads/share/" + Uri.EscapeDataString(user) + "/" + Uri.EscapeDataString(name) };
            if (f["method"] == "IsImgExist")
            {
                reply["IsExist"] = File.Exists(file);
                return reply;
            }
            var picture = f.Files.Values.FirstOrDefault();
            if (picture != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, picture.Data);
            }
            reply["result"] = picture != null;
            return reply;
        }

        private void SaveState()
        {
            Directory.CreateDirectory(_state);
            Write("users.json", _accounts);
            Write("examrecords.json", _exams);
            Write("topicrecords.json", _topicRecords);
            Write("feedback.json", _feedback);
            Write("classresults.json", _results);
            Write("speakitems.json", _speakItems);
            Write("locks.json", _locks);
            Write("teachermessages.json", _messages);
        }

        private void Write(string name, object value)
        {
            File.WriteAllText(Path.Combine(_state, name), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private static T Read<T>(string file) where T : new()
        {
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : new T();
        }

        private static string Safe(string name)
        {
            name = Path.GetFileName(name ?? "");
            return name == "" || name == ".." ? "_" : name;
        }

        private static void Send(HttpListenerResponse rs, JObject reply)
        {
            Send(rs, "application/json; charset=utf-8", reply.ToString(Formatting.None));
        }

        private static void Send(HttpListenerResponse rs, string type, string text)
        {
            Send(rs, type, Encoding.UTF8.GetBytes(text));
        }

        private static void Send(HttpListenerResponse rs, string type, byte[] body, int status = 200)
        {
            rs.StatusCode = status;
            rs.ContentType = type;
            rs.ContentLength64 = body.Length;
            rs.OutputStream.Write(body, 0, body.Length);
            rs.Close();
        }

        private static string Mime(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": return "text/html; charset=utf-8";
                case ".json": return "application/json; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".wav": return "audio/wav";
                default: return "application/octet-stream";
            }
        }
    }
}
