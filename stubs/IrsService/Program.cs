// Replacement for the issue service, written from the requests that IrsClient sends (the list at
// the top of IrsClient.cs) and from the discovery lookup of ProviderUtils.Initialise. It keeps its
// state in memory and serves the form definitions of forms.json beside it.
// Usage: IrsService.exe PORT TOKEN [USER]; it answers at http://127.0.0.1:PORT/ only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace IrsService
{
    internal static class Program
    {
        private const string RepositoriesPath = "/ws/sv1.0/Repositories/";
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly Dictionary<string, Dictionary<string, object>> Instances = new Dictionary<string, Dictionary<string, object>>();
        private static readonly Dictionary<string, string> IssueOf = new Dictionary<string, string>();
        private static readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
        private static ArrayList _forms;
        private static string _baseUrl, _token, _user;
        private static int _lastId;

        private class Upload
        {
            public long Length;
            public MemoryStream Data = new MemoryStream();
            public string ETag = "\"" + Guid.NewGuid().ToString("N") + "\"";
        }

        private static void Main(string[] args)
        {
            _baseUrl = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            _token = args[1];
            _user = args.Length > 2 ? args[2] : "Service user";
            // A definition is an object in the data file and a JSON string in the service's reply.
            _forms = (ArrayList)Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(Folder, "forms.json")))["instances"];
            foreach (Dictionary<string, object> form in _forms)
            {
                var properties = (Dictionary<string, object>)form["properties"];
                properties["Definition"] = Json.Serialize(properties["Definition"]);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(_baseUrl);
            listener.Start();
            Console.WriteLine("Issue service replacement at " + _baseUrl);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, new Dictionary<string, object> { { "errorMessage", e.Message } });
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery);
            if (path.Equals("/WebService/GetUrl", StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 200, new { result = new { url = _baseUrl + "ws" } });
                return;
            }
            if (request.Headers["Authorization"] != "Token " + _token)
            {
                Reply(context, 401, new Dictionary<string, object> { { "errorMessage", "Not signed in" } });
                return;
            }
            // {repository}/{schema}/{class}[/{id}[/{related class} or /$file]]; one repository is kept.
            var parts = path.StartsWith(RepositoriesPath) ? path.Substring(RepositoriesPath.Length).Split('/') : new string[0];
            var method = request.HttpMethod;
            if (parts.Length == 3 && parts[1] == "Forms_EC_Mapping" && parts[2] == "FormDefinition" && method == "GET")
                Reply(context, 200, new { instances = _forms });
            else if (parts.Length == 5 && parts[2] == "FormImage" && parts[4] == "$file" && method == "GET")
            {
                var file = Path.Combine(Folder, Path.GetFileName(parts[3]) + ".png");
                if (File.Exists(file))
                    ReplyBytes(context, 200, File.ReadAllBytes(file));
                else
                    Reply(context, 404, null);
            }
            else if (parts.Length == 3 && method == "POST")
                Create(context, parts[1], parts[2], Posted(request));
            else if (parts.Length < 4 || !Instances.ContainsKey(parts[3]) || (string)Instances[parts[3]]["className"] != parts[2])
                Reply(context, 404, new Dictionary<string, object> { { "errorMessage", "No such instance" } });
            else if (parts.Length == 4 && method == "GET")
                Reply(context, 200, new { instances = new[] { Instances[parts[3]] } });
            else if (parts.Length == 4 && method == "POST")
                Modify(context, Instances[parts[3]], Posted(request));
            else if (parts.Length == 4 && method == "DELETE")
            {
                Instances.Remove(parts[3]);
                IssueOf.Remove(parts[3]);
                Uploads.Remove(parts[3]);
                Reply(context, 200, null);
            }
            else if (parts.Length == 5 && parts[4] == "$file" && method == "PUT")
                Receive(context, parts[3]);
            else if (parts.Length == 5 && parts[4] == "$file" && method == "GET")
            {
                Upload upload;
                if (Uploads.TryGetValue(parts[3], out upload) && upload.Data.Length == upload.Length)
                    ReplyBytes(context, 200, upload.Data.ToArray());
                else
                    Reply(context, 404, null);
            }
            else if (parts.Length == 5 && method == "GET")
                Related(context, parts[3], parts[4]);
            else
                Reply(context, 400, new Dictionary<string, object> { { "errorMessage", "Unknown request" } });
        }

        private static Dictionary<string, object> Posted(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream))
                return (Dictionary<string, object>)Json.Deserialize<Dictionary<string, object>>(reader.ReadToEnd())["instance"];
        }

        private static Dictionary<string, object> NewInstance(string schema, string className, Dictionary<string, object> properties)
        {
            var id = (++_lastId).ToString();
            var instance = new Dictionary<string, object>
            {
                { "className", className }, { "schemaName", schema }, { "instanceId", id }, { "properties", properties }
            };
            Instances[id] = instance;
            return instance;
        }

        private static void Create(HttpListenerContext context, string schema, string className, Dictionary<string, object> posted)
        {
            var properties = (Dictionary<string, object>)posted["properties"];
            if (className == "_Comment")
            {
                properties["Author"] = _user;
                properties["ModifiedDate"] = DateTime.Now.ToString("o");
            }
            var instance = NewInstance(schema, className, properties);
            var id = (string)instance["instanceId"];
            object relations;
            if (posted.TryGetValue("relationshipInstances", out relations) && relations is ArrayList)
                foreach (Dictionary<string, object> relation in (ArrayList)relations)
                    if ((string)relation["className"] == "_InstanceComments" || (string)relation["className"] == "BaseAttachment")
                        IssueOf[id] = (string)((Dictionary<string, object>)relation["relatedInstance"])["instanceId"];
            if (!IssueOf.ContainsKey(id))
                Audit(instance, "Created", properties.ToDictionary(p => p.Key, p => (object)null));
            Reply(context, className == "Attachment" ? 201 : 200, Changed("Created", instance));
        }

        private static void Modify(HttpListenerContext context, Dictionary<string, object> instance, Dictionary<string, object> posted)
        {
            var properties = (Dictionary<string, object>)instance["properties"];
            var old = new Dictionary<string, object>();
            foreach (var pair in (Dictionary<string, object>)posted["properties"])
            {
                object value;
                properties.TryGetValue(pair.Key, out value);
                if (Text(value) != Text(pair.Value))
                    old[pair.Key] = value;
                properties[pair.Key] = pair.Value;
            }
            if (old.Any() && !IssueOf.ContainsKey((string)instance["instanceId"]))
                Audit(instance, "Modified", old);
            Reply(context, 200, Changed("Modified", instance));
        }

        /// <summary>
        /// Records who changed which properties of an issue, with their old and new values.
        /// </summary>
        private static void Audit(Dictionary<string, object> issue, string action, Dictionary<string, object> oldValues)
        {
            var properties = (Dictionary<string, object>)issue["properties"];
            var record = NewInstance((string)issue["schemaName"], "AuditRecord", new Dictionary<string, object>
            {
                { "RecordBy", _user }, { "RecordById", _user }, { "RecordDate", DateTime.Now.ToString("o") }, { "Action", action },
                { "Values", oldValues.Select(p => new Dictionary<string, object>
                    { { "Property", p.Key }, { "OldValue", Text(p.Value) }, { "NewValue", Text(properties[p.Key]) } }).ToList() }
            });
            IssueOf[(string)record["instanceId"]] = (string)issue["instanceId"];
        }

        private static string Text(object value)
        {
            return value == null || value is string ? (string)value : Json.Serialize(value);
        }

        private static object Changed(string change, Dictionary<string, object> instance)
        {
            return new { changedInstance = new { change, instanceAfterChange = instance } };
        }

        /// <summary>
        /// Attachments come as a list; comments and audit records as the issue's related instances.
        /// </summary>
        private static void Related(HttpListenerContext context, string issueId, string className)
        {
            var related = IssueOf.Where(p => p.Value == issueId && (string)Instances[p.Key]["className"] == className)
                .Select(p => Instances[p.Key]).ToList();
            if (className == "Attachment")
            {
                Reply(context, 200, new { instances = related });
                return;
            }
            var issue = new Dictionary<string, object>(Instances[issueId]);
            issue["relationshipInstances"] = related.Select(r => new Dictionary<string, object>
            {
                { "className", className == "_Comment" ? "_InstanceComments" : "_InstanceAuditRecords" },
                { "schemaName", issue["schemaName"] }, { "direction", "forward" }, { "relatedInstance", r }
            }).ToList();
            Reply(context, 200, new { instances = new[] { issue } });
        }

        /// <summary>
        /// The resumable upload: "Content-Range: bytes */N" asks what is held (308 with Range and
        /// ETag, or 200 when whole); "bytes a-b/N" with If-Match of the last ETag adds a chunk.
        /// </summary>
        private static void Receive(HttpListenerContext context, string id)
        {
            var request = context.Request;
            var range = Regex.Match(request.Headers["Content-Range"] ?? "", @"^bytes (\*|(\d+)-(\d+))/(\d+)$");
            if (!range.Success || (string)Instances[id]["className"] != "Attachment")
            {
                Reply(context, 400, new Dictionary<string, object> { { "errorMessage", "Bad upload" } });
                return;
            }
            var length = long.Parse(range.Groups[4].Value);
            Upload upload;
            if (!Uploads.TryGetValue(id, out upload) || upload.Length != length)
                Uploads[id] = upload = new Upload { Length = length };
            if (range.Groups[1].Value != "*")
            {
                if (request.Headers["If-Match"] != upload.ETag)
                {
                    Reply(context, 412, null);
                    return;
                }
                var from = long.Parse(range.Groups[2].Value);
                if (from == upload.Data.Length)
                {
                    request.InputStream.CopyTo(upload.Data);
                    upload.ETag = "\"" + Guid.NewGuid().ToString("N") + "\"";
                }
            }
            if (upload.Data.Length >= length)
            {
                Reply(context, 200, new { instance = Instances[id] });
                return;
            }
            var response = context.Response;
            if (upload.Data.Length > 0)
                response.AddHeader("Range", "bytes=0-" + (upload.Data.Length - 1));
            response.AddHeader("ETag", upload.ETag);
            Reply(context, 308, null);
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            context.Response.ContentType = "application/json";
            ReplyBytes(context, status, body == null ? new byte[0] : Encoding.UTF8.GetBytes(Json.Serialize(body)));
        }

        private static void ReplyBytes(HttpListenerContext context, int status, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
