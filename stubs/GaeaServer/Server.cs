// Stand-in for the content back end that CoolTVData calls at HOST + "/gaea/api/...": a small
// HttpListener server that computes every reply from its data file (see data.json). Every reply is
// the envelope {"status", "error", "message", "reqId", "result"}; an unknown address or id answers
// status 0 with an error text and a null result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using System.Net;
using System.Text;

namespace GaeaServer
{
    public class Server
    {
        private static readonly DateTime startTime = new DateTime(1970, 1, 1);

        private static readonly string[] pagedLists =
        {
            "action_types", "area_types", "content_types", "quality_types", "browser_types", "os_types", "notifies"
        };

        private readonly HttpListener listener = new HttpListener();

        private readonly JsonObject data;

        public Server(string prefix, string dataFile)
        {
            data = (JsonObject)JsonValue.Parse(File.ReadAllText(dataFile, Encoding.UTF8));
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // the listener was stopped
            }
            listener.BeginGetContext(OnContext, null);

            JsonObject reply = new JsonObject();
            reply.Add("status", 1);
            reply.Add("error", null);
            reply.Add("message", null);
            reply.Add("reqId", Guid.NewGuid().ToString("N"));
            try
            {
                reply.Add("result", Answer(new Uri(context.Request.Url, context.Request.RawUrl)));
            }
            catch (Exception e)
            {
                reply["status"] = 0;
                reply["error"] = e.Message;
                reply["result"] = null;
            }
            byte[] body = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private JsonValue Answer(Uri url)
        {
            const string api = "/gaea/api/";
            if (!url.AbsolutePath.StartsWith(api))
                throw new ArgumentException("unknown address: " + url.AbsolutePath);
            string[] path = url.AbsolutePath.Substring(api.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            Dictionary<string, string> query = url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");

            if (path.Length == 1 && pagedLists.Contains(path[0]))
                return Page(List(path[0]), query, null);
            if (path.Length == 1 && path[0] == "messages")
                return Page(List("messages").Select(WithResource).ToList(), query, null);
            if (path.Length == 1 && path[0] == "app_infos")
                return data["app_infos"];
            if (path.Length == 3 && path[0] == "dirs" && path[2] == "resources")
                return Page(InDirectory(path[1]).ToList(), query, Value(query, "order_by"));
            if (path.Length == 4 && path[0] == "dirs" && path[2] == "search")
                return Page(Search(InDirectory(path[1]), path[3], query).ToList(), query, null);
            if (path.Length == 2 && path[0] == "resources" && path[1] == "thumbnails")
                return new JsonArray(List("resources").OrderByDescending(r => (double)r["updatedOn"])
                    .Take(int.Parse(Value(query, "number") ?? "20")).Select(r => r["thumbnail"]));
            if (path.Length >= 2 && path[0] == "resources")
            {
                JsonObject resource = Find(List("resources"), path[1], "resource");
                if (path.Length == 2)
                    return resource;
                List<JsonObject> episodes = List("episodes").Where(e => e["resId"].ToString() == path[1]).ToList();
                if (path.Length == 3 && path[2] == "episodes")
                    return Page(episodes, query, null);
                if (path.Length >= 4 && path[2] == "episodes")
                {
                    JsonObject episode = Find(episodes, path[3], "episode");
                    if (path.Length == 4)
                        return episode;
                    if (path.Length == 5 && path[4] == "urls")
                        return new JsonArray(List("urls").Where(u => u["episodeId"].ToString() == path[3]).Cast<JsonValue>());
                }
            }
            throw new ArgumentException("unknown address: " + url.AbsolutePath);
        }

        private List<JsonObject> List(string name)
        {
            return data[name].Cast<JsonObject>().ToList();
        }

        private static string Value(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : null;
        }

        private static JsonObject Find(IEnumerable<JsonObject> items, string id, string what)
        {
            JsonObject item = items.FirstOrDefault(i => i["id"].ToString() == id);
            if (item == null)
                throw new KeyNotFoundException("no " + what + " " + id);
            return item;
        }

        private IEnumerable<JsonObject> InDirectory(string dirId)
        {
            return List("resources").Where(r => r["dirId"].ToString() == dirId);
        }

        /// <summary>
        /// Title or pinyin holds the key, ignoring case; then the release years year_from..year_to
        /// or the area type, when those are sent.
        /// </summary>
        private static IEnumerable<JsonObject> Search(IEnumerable<JsonObject> resources, string key, Dictionary<string, string> query)
        {
            resources = resources.Where(r => ((string)r["title"]).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0
                || ((string)r["pinyin"]).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            string from = Value(query, "year_from"), to = Value(query, "year_to"), area = Value(query, "area_type_id");
            if (from != null && to != null)
                resources = resources.Where(r => Year(r) >= int.Parse(from) && Year(r) <= int.Parse(to));
            if (area != null)
                resources = resources.Where(r => r["areaTypeId"].ToString() == area);
            return resources;
        }

        private static int Year(JsonObject resource)
        {
            return startTime.AddMilliseconds((double)resource["releasedOn"]).Year;
        }

        private JsonObject WithResource(JsonObject message)
        {
            JsonObject resource = Find(List("resources"), message["resId"].ToString(), "resource");
            JsonObject result = new JsonObject(message);
            result.Add("resTitle", resource["title"]);
            result.Add("resThumbnail", resource["thumbnail"]);
            return result;
        }

        /// <summary>
        /// The page that page_no and page_size (30 when absent) name, after sorting by the keys of
        /// orderBy ("released_on DESC,updated_on DESC") in turn.
        /// </summary>
        private static JsonObject Page(List<JsonObject> items, Dictionary<string, string> query, string orderBy)
        {
            string[] keys = orderBy == null ? new string[0] : orderBy.Split(',').Select(k => k.Trim()).ToArray();
            IEnumerable<JsonObject> sorted = items;
            Comparer<JsonValue> comparer = Comparer<JsonValue>.Create(Compare);
            foreach (string key in keys.Reverse())
            {
                string field = CamelCase(key.Split(' ')[0]);
                sorted = key.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase)
                    ? sorted.OrderBy(i => i[field], comparer)
                    : sorted.OrderByDescending(i => i[field], comparer);
            }
            int pageNo = int.Parse(Value(query, "page_no") ?? "1");
            int pageSize = int.Parse(Value(query, "page_size") ?? "30");
            int totalPages = (items.Count + pageSize - 1) / pageSize;
            bool hasNext = pageNo < totalPages, hasPre = pageNo > 1;
            JsonObject page = new JsonObject();
            page.Add("autoCount", true);
            page.Add("first", (pageNo - 1) * pageSize + 1);
            page.Add("hasNext", hasNext);
            page.Add("hasPre", hasPre);
            page.Add("nextPage", hasNext ? pageNo + 1 : pageNo);
            page.Add("order", orderBy == null ? null : string.Join(",", keys.Select(k => k.Split(' ').Last())));
            page.Add("orderBy", orderBy == null ? null : string.Join(",", keys.Select(k => k.Split(' ')[0])));
            page.Add("orderBySetted", orderBy != null);
            page.Add("pageNo", pageNo);
            page.Add("pageSize", pageSize);
            page.Add("prePage", hasPre ? pageNo - 1 : pageNo);
            page.Add("totalCount", (long)items.Count);
            page.Add("totalPages", totalPages);
            page.Add("items", new JsonArray(sorted.Skip((pageNo - 1) * pageSize).Take(pageSize).Cast<JsonValue>()));
            return page;
        }

        private static string CamelCase(string snakeCase)
        {
            string[] words = snakeCase.Split('_');
            return words[0] + string.Concat(words.Skip(1).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
        }

        private static int Compare(JsonValue a, JsonValue b)
        {
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a.JsonType == JsonType.Number)
                return ((double)a).CompareTo((double)b);
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }
}
