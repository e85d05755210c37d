// Stand-in for the servers that the program and its library talk to, which cannot be had here:
// the print service (role "print"), the central server ЦУ (role "central"), the licence server
// (role "licence", which always refuses activation) and a TSC network printer (role "printer",
// which answers its serial-number query). Not a rebuild of them: it keeps in memory what is posted
// to it and answers the routes that the clients build, on 127.0.0.1 only.
//   mono StandInServer.exe print|central|licence <port>
//   mono StandInServer.exe printer <port> <serial>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class Server : IDisposable
    {
        private readonly string _role;
        private readonly HttpListener _listener;
        private readonly TcpListener _printer;
        private readonly string _serial;
        private readonly object _lock = new object();

        // In-memory state, filled only from requests.
        private readonly Dictionary<string, string> _clients = new Dictionary<string, string>();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, JObject> _users = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _templates = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _jobs = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _tasks = new Dictionary<string, JObject>();
        private JArray _printers = new JArray();

        public int Port { get; }

        public static void Main(string[] args)
        {
            using (var server = new Server(args[0], int.Parse(args[1]), args.Length > 2 ? args[2] : null))
            {
                Console.WriteLine($"{args[0]}: 127.0.0.1:{server.Port}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public Server(string role, int port, string serial = null)
        {
            _role = role;
            Port = port;
            if (role == "printer")
            {
                _serial = serial;
                _printer = new TcpListener(IPAddress.Loopback, port);
                _printer.Start();
                new Thread(ServePrinter) { IsBackground = true }.Start();
                return;
            }
            if (role != "print" && role != "central" && role != "licence")
                throw new ArgumentException("role: print, central, licence or printer");
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A free port on 127.0.0.1.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener?.Close();
            _printer?.Stop();
        }

        private void ServePrinter()
        {
            try
            {
                while (true)
                {
                    using (var client = _printer.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string query = reader.ReadLine();
                        if (query != null && query.StartsWith("OUT GETSETTING$(\"SYSTEM\",\"INFORMATION\",\"SERIAL\")"))
                        {
                            byte[] answer = Encoding.ASCII.GetBytes(_serial + "\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status;
            string body;
            try
            {
                string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (_lock)
                    status = Route(context.Request, text, out body);
            }
            catch (Exception ex)
            {
                status = 400;
                body = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Field(JObject obj, string name) => (string)obj.GetValue(name, StringComparison.OrdinalIgnoreCase);

        private static string Json(object value) => JsonConvert.SerializeObject(value);

        private int Route(HttpListenerRequest request, string text, out string body)
        {
            string path = request.Url.AbsolutePath;
            string method = request.HttpMethod;
            var query = request.QueryString;
            body = "";

            if (_role == "licence")
            {
                if (method == "POST" && path == "/GetMessage")
                {
                    var asked = JObject.Parse(text);
                    body = Json(new
                    {
                        message = $"Сообщений для устройства {Field(asked, "deviceId")} версии {Field(asked, "version")} нет",
                        messageType = (int?)asked.GetValue("messageType", StringComparison.OrdinalIgnoreCase) ?? 0,
                        version = Field(asked, "version"),
                        productID = Field(asked, "productID"),
                        deviceId = Field(asked, "deviceId"),
                        url = ""
                    });
                    return 200;
                }
                if (method == "GET" && path == "/Activation/Online")
                {
                    body = "Активация отклонена: сервер лицензий не выдаёт лицензий";
                    return 403;
                }
                return NotFound(path, out body);
            }

            // Routes open without a token.
            if (_role == "print" && method == "POST" && path == "/api/PrintService/Register")
            {
                var client = JObject.Parse(text);
                _clients[Field(client, "userName") ?? ""] = Field(client, "password") ?? "";
                body = Json(new { registered = Field(client, "userName"), masterHost = Field(client, "masterHost") });
                return 200;
            }
            if (_role == "print" && method == "GET" && path == "/api/PrintService/Login")
            {
                if (!_clients.TryGetValue(query["user"] ?? "", out string password) || password != (query["pwd"] ?? ""))
                {
                    body = "Неверное имя пользователя или пароль";
                    return 401;
                }
                body = Json(new { token = NewToken(), createdOn = DateTime.Now });
                return 200;
            }
            if (_role == "central" && method == "POST" && path == "/odata/Identity/ApplicationUsers/Create")
            {
                var user = JObject.Parse(text);
                user["Id"] = Guid.NewGuid().ToString();
                _users[(string)user["Id"]] = user;
                body = user.ToString(Formatting.None);
                return 200;
            }
            if (_role == "central" && method == "GET" && path == "/Account/Token")
            {
                var user = _users.Values.FirstOrDefault(u => Field(u, "userName") == query["userName"] && Field(u, "password") == query["password"]);
                if (user == null)
                {
                    body = "Неверное имя пользователя или пароль";
                    return 401;
                }
                body = NewToken();
                return 200;
            }

            // The clients send a token as a bearer, and in a "clientToken" header on a raw GET.
            string authorization = request.Headers["Authorization"] ?? "";
            string token = authorization.StartsWith("Bearer ") ? authorization.Substring("Bearer ".Length) : request.Headers["clientToken"];
            if (token == null || !_tokens.Contains(token))
            {
                body = "Требуется авторизация";
                return 401;
            }

            if (_role == "central")
            {
                if (method == "GET" && path.StartsWith("/odata/Identity/ApplicationUsers/"))
                    return Find(_users, path.Substring("/odata/Identity/ApplicationUsers/".Length), out body);
                if (path == "/Template/Template" && method == "POST")
                    return AddTemplate(text, out body);
                if (path == "/Template/Template" && method == "PATCH")
                    return UpdateTemplate(text, out body);
                if (path == "/Template/Template" && method == "GET")
                    return Find(_templates, query["id"], out body);
                if (path == "/Template/Templates" && method == "GET")
                {
                    body = Json(_templates.Values);
                    return 200;
                }
            }

            // The print service takes a licence by SetLicense and reports it by GetLicenseOld; the
            // central server by GetLicense. Both refuse every licence.
            string licenceRoute = _role == "print" ? "/api/PrintService/GetLicenseOld" : "/api/PrintService/GetLicense";
            if (method == "GET" && path == licenceRoute)
            {
                body = "Лицензия не установлена";
                return 404;
            }
            if ((method == "PUT" && path == "/api/PrintService/PutLicense") || (_role == "print" && method == "POST" && path == "/api/PrintService/SetLicense"))
            {
                body = "Лицензия отклонена";
                return 400;
            }

            switch (method + " " + path)
            {
                case "POST /api/PrintService/GetLicenseRequest":
                    body = Json(new { licenseRequest = Convert.ToBase64String(Encoding.UTF8.GetBytes(JObject.Parse(text).ToString(Formatting.None))) });
                    return 200;
                case "GET /api/PrintService/GetHostInfo":
                    body = Json(new
                    {
                        hostName = Environment.MachineName,
                        printers = _printers.Select(p => Field((JObject)p, "printerName")).ToArray(),
                        servicePrinters = _printers,
                        templates = _templates.Values.Select(t => new { templateId = Field(t, "templateId"), templateName = Field(t, "templateName"), templateType = (int?)t.GetValue("templateType", StringComparison.OrdinalIgnoreCase) ?? 0 }),
                        tasks = _tasks.Values,
                        jobs = _jobs.Values,
                        deviceId = Convert.ToBase64String(Encoding.UTF8.GetBytes(Environment.MachineName))
                    });
                    return 200;
                case "GET /api/PrintService/GetVersion":
                    body = Json(new { version = typeof(Server).Assembly.GetName().Version.ToString() });
                    return 200;
                case "GET /api/PrintService/ResetService":
                    _clients.Clear();
                    _tokens.Clear();
                    return 200;
                case "POST /api/Templates/addTemplate":
                    return AddTemplate(text, out body);
                case "PUT /api/Templates/updateTemplate":
                    return UpdateTemplate(text, out body);
                case "DELETE /api/Templates/removeTemplate":
                    return Remove(_templates, query["templateId"], out body);
                case "GET /api/Templates/getAllTemplates":
                    body = Json(_templates.Values);
                    return 200;
                case "GET /api/Templates/getTemplatesInfo":
                    body = Json(_templates.Values.Select(t => new { templateId = Field(t, "templateId"), templateName = Field(t, "templateName") }));
                    return 200;
                case "GET /api/Templates/getTemplateById":
                    return Find(_templates, query["templateId"], out body);
                case "PATCH /api/Printers/setPrinters":
                    _printers = JArray.Parse(text);
                    return 200;
                case "POST /api/Jobs/ScheduleJob":
                {
                    var job = JObject.Parse(text);
                    string jobId = Field(job, "jobId") ?? Guid.NewGuid().ToString();
                    job["jobId"] = jobId;
                    job["taskId"] = PlaceTask(Field(job, "jobName"), Field(job, "templateId"));
                    _jobs[jobId] = job;
                    body = job.ToString(Formatting.None);
                    return 200;
                }
                case "GET /api/Jobs/setJobStatus":
                    if (!_jobs.TryGetValue(query["jobId"] ?? "", out JObject statusJob))
                        return NotFound(query["jobId"], out body);
                    statusJob["statusId"] = int.Parse(query["statusId"]);
                    return 200;
                case "DELETE /api/Jobs/removeJob":
                    return Remove(_jobs, query["jobId"], out body);
                case "GET /api/Jobs/getAllJobs":
                    body = Json(_jobs.Values);
                    return 200;
                case "GET /api/Print/getTasks":
                    body = Json(_tasks.Values);
                    return 200;
                case "DELETE /api/Print/removeTask":
                    return Remove(_tasks, query["taskId"], out body);
                case "GET /api/Print/repeatTask":
                    if (!_tasks.TryGetValue(query["taskId"] ?? "", out JObject repeated))
                        return NotFound(query["taskId"], out body);
                    body = Json(new { taskId = PlaceTask(Field(repeated, "taskName"), Field(repeated, "templateId")) });
                    return 200;
            }
            return NotFound(path, out body);
        }

        private string NewToken()
        {
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return token;
        }

        private string PlaceTask(string name, string templateId)
        {
            string taskId = Guid.NewGuid().ToString();
            _tasks[taskId] = JObject.FromObject(new { taskId, taskName = name, templateId, statusId = 0, startDate = DateTime.Now });
            return taskId;
        }

        private int AddTemplate(string text, out string body)
        {
            var template = JObject.Parse(text);
            string id = Field(template, "templateId");
            if (string.IsNullOrEmpty(id))
                template["templateId"] = id = Guid.NewGuid().ToString();
            if (_templates.ContainsKey(id))
            {
                body = $"Шаблон {id} уже есть";
                return 409;
            }
            _templates[id] = template;
            body = template.ToString(Formatting.None);
            return 200;
        }

        private int UpdateTemplate(string text, out string body)
        {
            var template = JObject.Parse(text);
            string id = Field(template, "templateId");
            if (id == null || !_templates.ContainsKey(id))
                return NotFound(id, out body);
            _templates[id] = template;
            body = template.ToString(Formatting.None);
            return 200;
        }

        private static int Find(Dictionary<string, JObject> items, string id, out string body)
        {
            if (id == null || !items.TryGetValue(id, out JObject item))
                return NotFound(id, out body);
            body = item.ToString(Formatting.None);
            return 200;
        }

        private static int Remove(Dictionary<string, JObject> items, string id, out string body)
        {
            if (id == null || !items.Remove(id))
                return NotFound(id, out body);
            body = "";
            return 200;
        }

        private static int NotFound(string what, out string body)
        {
            body = $"Не найдено: {what}";
            return 404;
        }
    }
}
