// Stand-in for the Valraria web API, which cannot be reached from here: an HttpListener on
// 127.0.0.1 that serves the endpoints the Valraria client calls, from data.json beside it. Tokens,
// console links, likes, watch-later lists, follows and reports are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValrariaServer
{
    public class ValrariaServer : IDisposable
    {
        private const int DEFAULT_PER_PAGE = 25;

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly JObject data;
        private readonly Dictionary<string, JObject> items = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string[]> tokens = new Dictionary<string, string[]>();
        private readonly Dictionary<long, string> consoleLinks = new Dictionary<long, string>();
        private readonly Dictionary<string, List<string>> likes = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, List<string>> watchLater = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, List<string>> following = new Dictionary<string, List<string>>();

        /// <summary>
        /// Each report made: the reporting user, the video and the reason code.
        /// </summary>
        public readonly List<string[]> Reports = new List<string[]>();

        public string BaseUrl { get; private set; }

        public ValrariaServer(string dataPath, int port)
        {
            data = JObject.Parse(File.ReadAllText(dataPath));
            foreach (string kind in new[] { "users", "videos", "channels", "groups", "albums", "categories" })
            {
                foreach (JObject item in data[kind])
                {
                    items[(string)item["uri"]] = item;
                }
            }
            foreach (JObject user in data["users"])
            {
                string uri = (string)user["uri"];
                foreach (JToken xuid in user["_xuids"] ?? new JArray())
                {
                    consoleLinks[(long)xuid] = uri;
                }
                likes[uri] = Strings(user["_likes"]);
                watchLater[uri] = Strings(user["_watchlater"]);
                following[uri] = Strings(user["_following"]);
            }

            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = (args.Length > 0) ? int.Parse(args[0]) : 8765;
            string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (ValrariaServer server = new ValrariaServer(dataPath, port))
            {
                Console.WriteLine("Valraria server stand-in listening on " + server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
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
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body;
            string contentType = "application/json";
            try
            {
                lock (sync)
                {
                    body = Route(context.Request, ref status, ref contentType);
                }
            }
            catch (HttpError e)
            {
                status = e.Status;
                body = new JObject(new JProperty("error", e.Message)).ToString();
            }
            catch (Exception e)
            {
                status = 500;
                body = new JObject(new JProperty("error", e.Message)).ToString();
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client has gone
            }
        }

        private class HttpError : Exception
        {
            public readonly int Status;

            public HttpError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private string Route(HttpListenerRequest request, ref int status, ref string contentType)
        {
            string method = request.HttpMethod;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            Dictionary<string, string> query = ParseForm(request.Url.Query);
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            bool isForm = (request.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded");
            Dictionary<string, string> form = ParseForm(isForm ? text : string.Empty);
            string me = Authenticate(request, isForm ? text : string.Empty);

            switch (method + " " + path)
            {
                case "POST /_xbox/login":
                    {
                        JObject json = JObject.Parse(text);
                        string user = FindUser((string)json["username"], (string)json["password"]);
                        consoleLinks[ConsoleId(json)] = user;
                        return SignInResult(user);
                    }
                case "POST /_xbox/verify":
                    {
                        string user;
                        if (!consoleLinks.TryGetValue(ConsoleId(JObject.Parse(text)), out user))
                        {
                            throw new HttpError(404, "console user is not linked to an account");
                        }
                        return SignInResult(user);
                    }
                case "POST /_xbox/logout":
                    tokens.Remove(TokenOf(request));
                    return string.Empty;
                case "POST /oauth/access_token":
                    {
                        string[] token = IssueToken(FindUser(Value(form, "x_auth_username"), Value(form, "x_auth_password")));
                        contentType = "application/x-www-form-urlencoded";
                        return "oauth_token=" + Uri.EscapeDataString(token[0]) + "&oauth_token_secret=" + Uri.EscapeDataString(token[1]);
                    }
                case "GET /_xbox/report_reasons":
                    return data["report_reasons"].ToString();
                case "GET /_xbox/ad_refresh_period":
                    return new JObject(new JProperty("result", data["ad_refresh_period"])).ToString();
                case "GET /videos":
                    {
                        string[] words = (Value(query, "query") ?? string.Empty).ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        List<JObject> found = All("videos").Where(video => Relevance(video, words) > 0).ToList();
                        found = Sort(found, Value(query, "sort") ?? "relevant", video => Relevance(video, words));
                        return Page(path, query, found, me);
                    }
                case "GET /channels":
                    return Page(path, query, All("channels").Where(channel => Value(query, "filter") != "featured" || (bool?)channel["_featured"] == true), me);
                case "GET /categories":
                    return Page(path, query, All("categories").Where(category => (bool?)category["top_level"] == true), me);
            }

            if (path == "/me" || path.StartsWith("/me/"))
            {
                if (me == null)
                {
                    throw new HttpError(401, "a signed-in user's token is required");
                }
                path = (path == "/me") ? me : path.Substring(3);
                if (method == "POST" || method == "DELETE")
                {
                    status = 204;
                    ChangeState(me, path, method == "POST");
                    return string.Empty;
                }
                switch (path)
                {
                    case "/videos":
                        return Page(path, query, All("videos").Where(video => (string)video["_user"] == me), me, "/me");
                    case "/albums":
                        return Page(path, query, All("albums").Where(album => (string)album["_user"] == me), me, "/me");
                    case "/channels":
                        return Page(path, query, All("channels").Where(channel => following[me].Contains((string)channel["uri"])), me, "/me");
                    case "/groups":
                        return Page(path, query, All("groups").Where(group => following[me].Contains((string)group["uri"])), me, "/me");
                    case "/feed":
                        return Page(path, query, Sort(All("videos").Where(video => following[me].Contains((string)video["_user"])
                            || following[me].Where(uri => uri.StartsWith("/channels/")).Any(channel => Strings(Item(channel)["_videos"]).Contains((string)video["uri"]))).ToList(), "date", null), me, "/me");
                    case "/followers":
                        return Page(path, query, Followers(me), me, "/me");
                    case "/likes":
                        return Page(path, query, likes[me].Select(Item), me, "/me");
                    case "/watchlater":
                        return Page(path, query, watchLater[me].Select(Item), me, "/me");
                    case "/appearances":
                        return Page(path, query, All("videos").Where(video => video["_credits"] != null && video["_credits"].Any(credit => (string)credit["user"] == me)), me, "/me");
                }
            }

            if (method == "POST" && path.EndsWith("/report"))
            {
                JObject video = Item(path.Substring(0, path.Length - "/report".Length));
                string reason = Value(form, "reason");
                if (me == null || reason == null || data["report_reasons"][reason] == null)
                {
                    throw new HttpError(400, "a signed-in user and a known reason are required");
                }
                Reports.Add(new[] { me, (string)video["uri"], reason });
                status = 201;
                return string.Empty;
            }

            if (method != "GET")
            {
                throw new HttpError(405, "method not allowed");
            }

            string[] segments = path.Split('/');
            if (segments.Length == 3)
            {
                return Output(Item(path), me).ToString();
            }
            if (segments.Length == 4)
            {
                JObject item = Item(string.Join("/", segments, 0, 3));
                string uri = (string)item["uri"];
                switch (segments[1] + "/" + segments[3])
                {
                    case "users/videos":
                        return Page(path, query, All("videos").Where(video => (string)video["_user"] == uri), me);
                    case "videos/videos":
                        return Page(path, query, All("videos").Where(video => video != item && Value(query, "filter") == "related" && IsRelated(item, video)), me);
                    case "videos/likes":
                        return Page(path, query, All("users").Where(user => likes[(string)user["uri"]].Contains(uri)), me);
                    case "videos/credits":
                        return Page(path, query, Credits(item), me);
                    case "channels/users":
                    case "groups/users":
                        return Page(path, query, Followers(uri), me);
                }
                if (segments[3] == "videos" && item["_videos"] != null)
                {
                    return Page(path, query, Strings(item["_videos"]).Select(Item), me);
                }
            }
            throw new HttpError(404, "not found: " + path);
        }

        private void ChangeState(string me, string path, bool add)
        {
            string[] segments = path.Split('/');
            if (segments.Length != 3)
            {
                throw new HttpError(404, "not found: " + path);
            }
            List<string> list;
            string uri;
            switch (segments[1])
            {
                case "likes":
                    list = likes[me];
                    uri = "/videos/" + segments[2];
                    break;
                case "watchlater":
                    list = watchLater[me];
                    uri = "/videos/" + segments[2];
                    break;
                case "following":
                    list = following[me];
                    uri = "/users/" + segments[2];
                    break;
                case "channels":
                case "groups":
                    list = following[me];
                    uri = path;
                    break;
                default:
                    throw new HttpError(404, "not found: " + path);
            }
            Item(uri);
            list.Remove(uri);
            if (add)
            {
                list.Add(uri);
            }
        }

        /// <summary>
        /// Returns the signed-in user of the request's OAuth token, null without a token. A request
        /// whose signature does not match its consumer and token secrets is refused.
        /// </summary>
        private string Authenticate(HttpListenerRequest request, string form)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("OAuth "))
            {
                return null;
            }
            Dictionary<string, string> oauth = header.Substring(6).Split(',')
                .Select(part => part.Trim().Split(new[] { '=' }, 2))
                .ToDictionary(part => Uri.UnescapeDataString(part[0]), part => Uri.UnescapeDataString(part[1].Trim('"')));

            string consumerSecret = Value(data["_consumers"].ToObject<Dictionary<string, string>>(), Value(oauth, "oauth_consumer_key"));
            string[] token = null;
            if (oauth.ContainsKey("oauth_token") && !tokens.TryGetValue(oauth["oauth_token"], out token))
            {
                throw new HttpError(401, "unknown token");
            }
            if (consumerSecret == null)
            {
                throw new HttpError(401, "unknown consumer");
            }

            List<string[]> parameters = ParsePairs(request.Url.Query).Concat(ParsePairs(form))
                .Concat(oauth.Where(pair => pair.Key != "oauth_signature").Select(pair => new[] { pair.Key, pair.Value }))
                .Select(pair => new[] { Encode(pair[0]), Encode(pair[1]) })
                .OrderBy(pair => pair[0], StringComparer.Ordinal).ThenBy(pair => pair[1], StringComparer.Ordinal).ToList();
            string baseString = request.HttpMethod + "&" + Encode(request.Url.GetLeftPart(UriPartial.Path)) + "&"
                + Encode(string.Join("&", parameters.Select(pair => pair[0] + "=" + pair[1]).ToArray()));
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode((token == null) ? "" : token[0]))))
            {
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) != Value(oauth, "oauth_signature"))
                {
                    throw new HttpError(401, "invalid signature");
                }
            }
            return (token == null) ? null : token[1];
        }

        private static string TokenOf(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            int i = header.IndexOf("oauth_token=\"");
            return (i < 0) ? string.Empty : Uri.UnescapeDataString(header.Substring(i + 13).Split('"')[0]);
        }

        private string FindUser(string email, string password)
        {
            JObject user = All("users").FirstOrDefault(u => string.Equals((string)u["_email"], email, StringComparison.OrdinalIgnoreCase) && (string)u["_password"] == password);
            if (user == null)
            {
                throw new HttpError(401, "wrong e-mail or password");
            }
            return (string)user["uri"];
        }

        /// <summary>
        /// The console id is the request's xuid, or the NameID of its base64 SAML assertion.
        /// </summary>
        private static long ConsoleId(JObject json)
        {
            if (json["saml"] == null)
            {
                return (long)json["xuid"];
            }
            XDocument saml = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)json["saml"])));
            return long.Parse(saml.Descendants().First(element => element.Name.LocalName == "NameID").Value);
        }

        private string[] IssueToken(string user)
        {
            string[] token = { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };
            tokens[token[0]] = new[] { token[1], user };
            return token;
        }

        private string SignInResult(string user)
        {
            string[] token = IssueToken(user);
            return new JObject(
                new JProperty("oauth_token", token[0]),
                new JProperty("oauth_token_secret", token[1]),
                new JProperty("user", Output(Item(user), user))).ToString();
        }

        private IEnumerable<JObject> All(string kind)
        {
            return data[kind].Cast<JObject>();
        }

        private JObject Item(string uri)
        {
            JObject item;
            if (uri == null || !items.TryGetValue(uri, out item))
            {
                throw new HttpError(404, "not found: " + uri);
            }
            return item;
        }

        private IEnumerable<JObject> Followers(string uri)
        {
            return All("users").Where(user => following[(string)user["uri"]].Contains(uri));
        }

        private IEnumerable<JObject> Credits(JObject video)
        {
            int i = 0;
            foreach (JToken credit in video["_credits"] ?? new JArray())
            {
                yield return new JObject(
                    new JProperty("uri", video["uri"] + "/credits/" + (++i)),
                    new JProperty("name", credit["role"]),
                    new JProperty("_user", credit["user"]));
            }
        }

        private static bool IsRelated(JObject video, JObject other)
        {
            return (string)video["_user"] == (string)other["_user"] || TagNames(video).Intersect(TagNames(other)).Any();
        }

        private static IEnumerable<string> TagNames(JObject video)
        {
            return (video["tags"] ?? new JArray()).Select(tag => ((string)tag["name"]).ToLowerInvariant());
        }

        /// <summary>
        /// Counts the query words found in the name (twice), the description and the tags.
        /// </summary>
        private static int Relevance(JObject video, string[] words)
        {
            string name = ((string)video["name"] ?? string.Empty).ToLowerInvariant();
            string description = ((string)video["description"] ?? string.Empty).ToLowerInvariant();
            return words.Sum(word => (name.Contains(word) ? 2 : 0) + (description.Contains(word) ? 1 : 0) + (TagNames(video).Contains(word) ? 1 : 0));
        }

        private List<JObject> Sort(List<JObject> list, string sort, Func<JObject, int> relevance)
        {
            switch (sort)
            {
                case "date":
                    return list.OrderByDescending(item => (DateTime?)item["created_time"]).ToList();
                case "alphabetical":
                    return list.OrderBy(item => (string)item["name"], StringComparer.OrdinalIgnoreCase).ToList();
                case "duration":
                    return list.OrderByDescending(item => (int?)item["duration"] ?? 0).ToList();
                case "likes":
                case "plays":
                case "comments":
                case "videos":
                case "followers":
                    return list.OrderByDescending(item => Stat(item, sort)).ToList();
                case "relevant":
                    return (relevance == null) ? list : list.OrderByDescending(relevance).ToList();
                default:
                    return list;
            }
        }

        private int Stat(JObject item, string name)
        {
            return (int?)Output(item, null)["stats"]?[name] ?? 0;
        }

        /// <summary>
        /// Returns one page of the list, with paging links relative to the API that keep the
        /// request's other query arguments.
        /// </summary>
        private string Page(string path, Dictionary<string, string> query, IEnumerable<JObject> list, string me, string pathPrefix = "")
        {
            List<JObject> all = list.ToList();
            int page = Math.Max(1, int.Parse(Value(query, "page") ?? "1"));
            int perPage = Math.Min(50, Math.Max(1, int.Parse(Value(query, "per_page") ?? DEFAULT_PER_PAGE.ToString())));
            int last = Math.Max(1, (all.Count + perPage - 1) / perPage);

            Func<int, string> link = n => pathPrefix + path + "?" + string.Join("&", query.Where(pair => pair.Key != "page" && pair.Key != "per_page")
                .Select(pair => Encode(pair.Key) + "=" + Encode(pair.Value))
                .Concat(new[] { "page=" + n, "per_page=" + perPage }).ToArray());

            return new JObject(
                new JProperty("total", all.Count),
                new JProperty("page", page),
                new JProperty("per_page", perPage),
                new JProperty("paging", new JObject(
                    new JProperty("next", (page < last) ? link(page + 1) : null),
                    new JProperty("previous", (page > 1) ? link(page - 1) : null),
                    new JProperty("first", link(1)),
                    new JProperty("last", link(last)))),
                new JProperty("data", new JArray(all.Skip((page - 1) * perPage).Take(perPage).Select(item => Output(item, me))))).ToString();
        }

        /// <summary>
        /// The item as the API shows it: fields starting with '_' are the server's own, the owner
        /// is written out in full, and the counts and interactions come from the current state.
        /// </summary>
        private JObject Output(JObject item, string me, int depth = 0)
        {
            JObject output = new JObject(item.Properties().Where(property => !property.Name.StartsWith("_")));
            string uri = (string)item["uri"];
            JObject stats = (JObject)output["stats"] ?? new JObject();
            JObject interactions = new JObject();
            string kind = items.ContainsKey(uri) ? uri.Split('/')[1] : string.Empty;

            if (item["_user"] != null && depth == 0)
            {
                output["user"] = Output(Item((string)item["_user"]), me, depth + 1);
            }
            if (kind == "videos")
            {
                stats["likes"] = likes.Values.Count(list => list.Contains(uri));
                interactions["like"] = Added(me != null && likes[me].Contains(uri));
                interactions["watchlater"] = Added(me != null && watchLater[me].Contains(uri));
            }
            else if (kind == "users")
            {
                stats["followers"] = Followers(uri).Count();
                stats["videos"] = All("videos").Count(video => (string)video["_user"] == uri);
                interactions["follow"] = Added(me != null && following[me].Contains(uri));
            }
            else if (kind == "channels" || kind == "groups")
            {
                stats["users"] = Followers(uri).Count();
                stats["videos"] = Strings(item["_videos"]).Count;
                interactions[(kind == "groups") ? "join" : "follow"] = Added(me != null && following[me].Contains(uri));
            }
            else if (kind == "categories" && item["_subcategories"] != null)
            {
                output["subcategories"] = new JArray(Strings(item["_subcategories"]).Select(sub => Output(Item(sub), me, depth + 1)));
            }
            output["stats"] = stats;
            output["metadata"] = new JObject(new JProperty("interactions", interactions));
            return output;
        }

        private static JObject Added(bool added)
        {
            return new JObject(new JProperty("added", added));
        }

        private static List<string> Strings(JToken token)
        {
            return (token == null) ? new List<string>() : token.Select(value => (string)value).ToList();
        }

        private static string Value(Dictionary<string, string> values, string name)
        {
            string value;
            return (name != null && values.TryGetValue(name, out value)) ? value : null;
        }

        private static List<string[]> ParsePairs(string text)
        {
            return text.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split(new[] { '=' }, 2))
                .Select(part => new[] { Decode(part[0]), Decode((part.Length > 1) ? part[1] : string.Empty) }).ToList();
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string[] pair in ParsePairs(text))
            {
                values[pair[0]] = pair[1];
            }
            return values;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        /// <summary>
        /// RFC 3986 percent-encoding, as OAuth 1.0 signs it.
        /// </summary>
        private static string Encode(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                sb.Append(char.IsLetterOrDigit(c) && c < 128 || "-._~".IndexOf(c) >= 0 ? c.ToString() : "%" + b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
