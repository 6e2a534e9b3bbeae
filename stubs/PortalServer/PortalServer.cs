// Stand-in for the MK portal's server, which is not to be had here: it serves the calls of
// ../shared/portal-api.md from memory, starting from a seed file, and accepts no licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// The stand-in portal: an HttpListener that answers one request at a time.
    /// </summary>
    public class PortalServer : IDisposable
    {
        /// <summary>
        /// The listener on the prefix.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The path of the prefix, stripped from every request's path.
        /// </summary>
        private readonly string basePath;

        /// <summary>
        /// The user name of each token that a login handed out.
        /// </summary>
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        /// <summary>
        /// The answer of the request being served: a JToken, bytes or null.
        /// </summary>
        private object answer;

        /// <summary>
        /// What the request being served changed, as the portal now holds it.
        /// </summary>
        private JToken held;

        /// <summary>
        /// Loads the seed file and prepares a listener on the prefix.
        /// </summary>
        public PortalServer(string prefix, string seedFile)
        {
            Data = JObject.Parse(File.ReadAllText(seedFile));
            basePath = new Uri(prefix).AbsolutePath;
            listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// All that the portal holds, keyed by the paths of the calls.
        /// </summary>
        public JObject Data { get; }

        /// <summary>
        /// Starts the portal: `PortalServer.exe prefix seedFile`.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var server = new PortalServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine("Stand-in MK portal listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Starts listening and serving on a background thread.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Serves requests until the listener closes.
        /// </summary>
        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Serve(context);
            }
        }

        /// <summary>
        /// Answers one request and prints its line.
        /// </summary>
        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            answer = null;
            held = null;
            int status;
            try
            {
                status = Route(request, request.Url.AbsolutePath.Substring(basePath.Length).Trim('/'), body.ToArray());
            }
            catch (Exception)
            {
                status = 400;
            }
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            byte[] bytes = answer as byte[];
            if (answer is JToken json)
            {
                response.ContentType = "application/json";
                bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            }
            if (bytes != null)
            {
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " " + status + (held == null ? "" : " " + held.ToString(Formatting.None)));
        }

        /// <summary>
        /// Does what the request asks and returns its status.
        /// </summary>
        private int Route(HttpListenerRequest request, string path, byte[] body)
        {
            string method = request.HttpMethod;
            string[] parts = path.Split('/');
            if (method == "POST" && path == "login")
            {
                JObject login = ReadJson(body);
                if (!Data["users"].Any(user => (string)user["userName"] == (string)login["userName"] && (string)user["password"] == (string)login["password"]))
                {
                    return 401;
                }
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = (string)login["userName"];
                answer = new JObject { ["token"] = token };
                return 200;
            }
            if (method == "POST" && (path == "login/licence" || path == "login/data-sharing-key"))
            {
                return 402;
            }
            string authorization = request.Headers["Authorization"] ?? "";
            string bearer = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            if (!tokens.TryGetValue(bearer, out string userName))
            {
                return 401;
            }
            string call = method + " " + parts[0] + "/" + (parts.Length - 1);
            switch (call)
            {
                case "DELETE login/0":
                    tokens.Remove(bearer);
                    return 204;
                case "POST binary-data/0":
                    answer = held = new JObject { ["hash"] = Store(body) };
                    return 200;
                case "GET binary-data/1":
                    string data = (string)Data["binary-data"][parts[1]];
                    answer = data == null ? null : Convert.FromBase64String(data);
                    return data == null ? 404 : 200;
                case "GET ledger-entries/0":
                case "GET documents/0":
                    string from = request.QueryString["from"], to = request.QueryString["to"];
                    answer = new JArray(Data[parts[0]].Where(item => string.CompareOrdinal((string)item["date"], from) >= 0 && string.CompareOrdinal((string)item["date"], to) <= 0));
                    return 200;
                case "GET ledger-entries/1":
                    answer = Find(Data["ledger-entries"], "uid", parts[1]);
                    return answer == null ? 404 : 200;
                case "PATCH ledger-entries/1":
                case "PATCH documents/1":
                    return Merge(Find(Data[parts[0]], "uid", parts[1]), body);
                case "POST ledger-entries/2":
                case "PUT ledger-entries/2":
                    JObject entry = Find(Data["ledger-entries"], "uid", parts[1]);
                    if (entry == null || parts[2] != "binary-data")
                    {
                        return 404;
                    }
                    if (method == "PUT")
                    {
                        entry["binaryData"] = new JArray(new JObject { ["fileName"] = request.QueryString["fileName"], ["hash"] = Store(body) });
                    }
                    else
                    {
                        JObject file = ReadJson(body);
                        ((JArray)entry["binaryData"]).Add(new JObject { ["fileName"] = file["fileName"], ["hash"] = file["hash"] });
                    }
                    held = entry;
                    return 204;
                case "POST ledger-results/2":
                case "DELETE ledger-results/2":
                    string month = parts[1] + "/" + parts[2];
                    if (!(Data["ledger-results"][month] is JArray results) || method == "DELETE")
                    {
                        Data["ledger-results"][month] = results = new JArray();
                    }
                    if (method == "POST")
                    {
                        results.Add(ReadJson(body));
                    }
                    held = results;
                    return 204;
                case "PATCH company-settings/1":
                case "PATCH natural-person/1":
                case "PATCH natural-person-social-insurance/1":
                    return Merge(Data[parts[0]][parts[1]] as JObject, body);
                case "GET ledger-accounts/1":
                    answer = Data["ledger-accounts"][parts[1]] ?? new JArray();
                    return 200;
                case "POST ledger-accounts/1":
                    JObject account = ReadJson(body);
                    if (!(Data["ledger-accounts"][parts[1]] is JArray accounts))
                    {
                        Data["ledger-accounts"][parts[1]] = accounts = new JArray();
                    }
                    if (Find(accounts, "number", (string)account["number"]) != null)
                    {
                        return 409;
                    }
                    accounts.Add(account);
                    held = accounts;
                    return 201;
                case "PATCH ledger-accounts/2":
                    return Merge(Find(Data["ledger-accounts"][parts[1]], "number", parts[2]), body);
                case "DELETE ledger-accounts/2":
                    JObject removed = Find(Data["ledger-accounts"][parts[1]], "number", parts[2]);
                    if (removed == null)
                    {
                        return 404;
                    }
                    removed.Remove();
                    held = Data["ledger-accounts"][parts[1]];
                    return 204;
                case "POST company-archive/1":
                case "PUT company-archive/0":
                    return CompanyArchive(method, parts, body, userName);
                case "POST backup-archives/0":
                    held = new JObject { ["email"] = request.QueryString["email"], ["phone"] = request.QueryString["phone"], ["hash"] = Store(body) };
                    ((JArray)Data["backup-archives"]).Add(held);
                    return 201;
            }
            return 404;
        }

        /// <summary>
        /// Checks the company archive out to the user, or checks binary data in as the archive.
        /// </summary>
        private int CompanyArchive(string method, string[] parts, byte[] body, string userName)
        {
            var archive = Data["company-archive"] as JObject;
            string holder = (string)archive?["lockedBy"];
            if (method == "POST" && (parts[1] != "checkout" || archive == null))
            {
                return 404;
            }
            if (holder != null && holder != userName)
            {
                return 423;
            }
            if (method == "POST")
            {
                archive["lockedBy"] = userName;
                held = archive;
                answer = Convert.FromBase64String((string)Data["binary-data"][(string)archive["hash"]]);
                return 200;
            }
            JObject checkin = ReadJson(body);
            if (Data["binary-data"][(string)checkin["hash"]] == null)
            {
                return 404;
            }
            Data["company-archive"] = held = new JObject { ["hash"] = checkin["hash"], ["lockedBy"] = (bool)checkin["release"] ? null : userName };
            return 204;
        }

        /// <summary>
        /// Merges a JSON body into an item; 404 when there is no item.
        /// </summary>
        private int Merge(JObject item, byte[] body)
        {
            if (item == null)
            {
                return 404;
            }
            item.Merge(ReadJson(body), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            answer = held = item;
            return 200;
        }

        /// <summary>
        /// Keeps bytes as binary data and returns their hash: lower-case hex SHA-256.
        /// </summary>
        private string Store(byte[] bytes)
        {
            using (SHA256 sha = SHA256.Create())
            {
                string hash = string.Concat(sha.ComputeHash(bytes).Select(b => b.ToString("x2")));
                Data["binary-data"][hash] = Convert.ToBase64String(bytes);
                return hash;
            }
        }

        /// <summary>
        /// The item of an array whose key has the value, or null.
        /// </summary>
        private static JObject Find(JToken items, string key, string value)
        {
            return items?.OfType<JObject>().FirstOrDefault(item => (string)item[key] == value);
        }

        /// <summary>
        /// Parses a body as a JSON object.
        /// </summary>
        private static JObject ReadJson(byte[] body)
        {
            return JObject.Parse(Encoding.UTF8.GetString(body));
        }
    }
}
