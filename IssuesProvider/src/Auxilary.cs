/*
 * Declares data types for instances, relations, changes, wrapped lists and project members, plus
 * the static helper that sends requests to a repository web service. ProviderUtils.Initialise must
 * run before any request. It starts two background lookups that get service addresses from a
 * discovery endpoint, and it stores the client services object used for tokens and logging. Each
 * request builds its address from the resolved service URL, blocking until that lookup ends, and
 * sends a cached token that is dropped on sign-in changes and on 500 or 401 replies. ScopesLogger
 * writes indented enter and leave lines around a using block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IssuesProvider
{
    /// <summary>
    /// An instance that also carries relations whose targets are monikers, unlike
    /// InstanceWithRelatedInstance, whose relations hold full related instances.
    /// </summary>
    public class NewInstanceWithRelations : Instance
    {
        private List<Relation> _relationshipInstances;
        public List<Relation> relationshipInstances {  get { return _relationshipInstances;} set { _relationshipInstances=value;} }
    }
    public class InstanceWithRelatedInstance : Instance
    {
        private List<RelatedInstance> _relationshipInstances;
        public List<RelatedInstance> relationshipInstances { get { return _relationshipInstances;} set { _relationshipInstances=value;} }
    }
    //---------------------------------------------------------------------------
    public class InstanceList : IEnumerable<Instance>
    {
        /// <summary>
        /// Enumeration goes straight to this list, so enumerating before the list is set throws a
        /// NullReferenceException.
        /// </summary>
        private List<Instance> _instances;
        public List<Instance> instances { get { return _instances; } set { _instances = value; } }

        public IEnumerator<Instance> GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }
    //---------------------------------------------------------------------------
    public class InstancesWithRelInstancesList : IEnumerable<InstanceWithRelatedInstance>
    {
        /// <summary>
        /// As in InstanceList, enumeration needs this list to be set first.
        /// </summary>
        private List<InstanceWithRelatedInstance> _instances;
        public List<InstanceWithRelatedInstance> instances { get { return _instances; } set { _instances = value; } }

        public IEnumerator<InstanceWithRelatedInstance> GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }
    //---------------------------------------------------------------------------
    public class InstanceWrapper
    {
        private Instance _instance;
        public Instance instance { get { return _instance; } set { _instance = value; } }
    }
    //---------------------------------------------------------------------------
    public class InstanceListWrapper
    {
        private InstanceList _instances;
        public InstanceList instances { get { return _instances; } set { _instances = value; } }
    }
    //---------------------------------------------------------------------------
    public class InstanceWrapperList : IEnumerable<InstanceWrapper>
    {
        private List<InstanceWrapper> _instances;
        public List<InstanceWrapper> instances { get { return _instances; } set { _instances = value; } }

        public IEnumerator<InstanceWrapper> GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }
    //---------------------------------------------------------------------------
    public class ChangedInstanceWrapper
    {
        /// <summary>
        /// Holds a single change record under the changedInstance property.
        /// </summary>
        private ChangedInstance _changedInstance;
        public ChangedInstance changedInstance { get { return _changedInstance; } set { _changedInstance = value; } }
    }
    //---------------------------------------------------------------------------
    public class ChangedInstance
    {
        /// <summary>
        /// A text describing the change, paired with the instance state after it.
        /// </summary>
        private string _change;
        private Instance _instanceAfterChange;

        public string change { get { return _change; } set { _change = value; } }
        public Instance instanceAfterChange { get { return _instanceAfterChange; } set { _instanceAfterChange = value; } }
    }
    //---------------------------------------------------------------------------
    public class Relation
    {
        private string _schemaName;
        private string _className;
        private string _direction;
        /// <summary>
        /// The target of the relation is identified by a moniker here, not by a full instance.
        /// </summary>
        private InstanceMoniker _relatedInstance;

        public string schemaName { get { return _schemaName; } set { _schemaName = value; } }
        public string className { get { return _className; } set { _className = value; } }
        public string direction { get { return _direction; } set { _direction = value; } }
        public InstanceMoniker relatedInstance { get { return _relatedInstance; } set { _relatedInstance = value; } }
    }
    //---------------------------------------------------------------------------
    public class RelatedInstance
    {
        private string _schemaName;
        private string _className;
        private string _direction;
        /// <summary>
        /// The target is a full instance, unlike Relation, which stores a moniker.
        /// </summary>
        private Instance _relatedInstance;

        public string schemaName { get { return _schemaName; } set { _schemaName = value; } }
        public string className { get { return _className; } set { _className = value; } }
        public string direction { get { return _direction; } set { _direction = value; } }
        public Instance relatedInstance { get { return _relatedInstance; } set { _relatedInstance = value; } }
    }
    //---------------------------------------------------------------------------
    public class ServiceResponse
    {
        /// <summary>
        /// GetUriByBuddi deserializes discovery replies into this type and reads the "url" key from
        /// result.
        /// </summary>
        private Dictionary<string, object> _request;
        private Dictionary<string, object> _inputs;
        private Dictionary<string, object> _result;
        public Dictionary<string, object> request { get { return _request; } set { _request = value; } }
        public Dictionary<string, object> inputs { get { return _inputs; } set { _inputs = value; } }
        public Dictionary<string, object> result { get { return _result; } set { _result = value; } }
    }

    //---------------------------------------------------------------------------
    public class ProjectMember : Instance
    {
        /// <summary>
        /// Reads values from the wrapped instance's properties dictionary, not from the state it
        /// inherits as an Instance.
        /// </summary>
        private Instance _instance;
        
        public ProjectMember(Instance instance)
        {
            _instance = instance;
        }
        public string Name 
        {
            // The as-cast yields null when the stored value is not a string; Email and UserId
            // behave the same way.
            get { return _instance.properties["Name"] as string; }
        }
        public string Email
        {
            get { return _instance.properties["Email"] as string; }
        }
        public string UserId
        {
            get { return _instance.properties["UserId"] as string; }
        }
        public bool IsRole
        {
            // The unboxing cast throws if the stored value is null or not a bool.
            get { return (bool)_instance.properties["IsRole"]; }
        }
    }

    public enum LogSeverity
    {
        Info,
        Warning,
        Error
    }
    public interface IMessageProvider
    {
        /// <summary>
        /// With only a message given, the entry is logged as Info, is not shown to the user and has
        /// no exception.
        /// </summary>
        void LogMessage(string message, LogSeverity severity = LogSeverity.Info, bool userVisible=false, Exception ex=null);
        MessageBoxResult MsgBox(string message, string caption, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Error);
        IntPtr MainWindow { get; }
    }
    public interface ISessionProvider
    {
        /// <summary>
        /// ProviderUtils passes the resolved service URL string as the party when it asks for a
        /// token.
        /// </summary>
        string GetToken(string party);
        string CurrentUserName { get; }
        string CurrentUserDisplay { get; }
        /// <summary>
        /// ProviderUtils subscribes to this event to drop its cached token.
        /// </summary>
        event EventHandler<SignInStatusChangedEventArgs> SignInStatusChanged;
    }
    public class SignInStatusChangedEventArgs : EventArgs
    {
        private bool _change;
        public bool Change { get { return _change; } set { _change = value; } }
    }
    //---------------------------------------------------------------------------
    internal class ProviderUtils
    {
        /// <summary>
        /// Set by Initialise to a running lookup; readers call Result, which blocks until discovery
        /// finishes and gives null if the lookup failed.
        /// </summary>
        public static Task<Uri> ServiceUrl { get; set; }
        /// <summary>
        /// Resolved the same way as ServiceUrl, but with a different url key in the discovery
        /// query.
        /// </summary>
        public static Task<Uri> ImsUrl { get; set; }
        /// <summary>
        /// Inserted between the base service address and the repository name when a repository is
        /// given.
        /// </summary>
        private const string repositoriesPath = @"/sv1.0/Repositories/";
        /// <summary>
        /// Cached authorization token; null means the next Token read asks the session provider
        /// again.
        /// </summary>
        private static string _token = null;
        /// <summary>
        /// Null until Initialise runs; every logging call in this file checks it first, and
        /// ScopesLogger reaches it through internal access.
        /// </summary>
        internal static IClientServices _sessionProvider = null;
        private static string _userAgent = null;
        /// <summary>
        /// Runs on a thread pool task, sends a GET to the discovery URL and returns the string at
        /// result["url"] as a Uri, or null. A WebException is logged and gives null. Any other
        /// exception faults the task, so reading Result then throws an AggregateException.
        /// </summary>
        private static Task<Uri> GetUriByBuddi(string buddiRequest)
        {
            return Task.Factory.StartNew<Uri>(() =>
            {
                HttpWebRequest request = WebRequest.Create(buddiRequest) as HttpWebRequest;
                request.Method = "GET";
                request.UserAgent = UserAgent;
                request.ContentType = "application/json";
                HttpWebResponse response;
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // A reply without a body stream yields no address.
                        if (responseStream == null)
                            return null;

                        using (var reader = new StreamReader(responseStream))
                        {
                            string res = reader.ReadToEnd();

                            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                            ServiceResponse servResponce = jsSerializer.Deserialize<ServiceResponse>(res);
                            object responseUrl = null;
                            if (null != servResponce)
                                servResponce.result.TryGetValue("url", out responseUrl);
                            // The type test covers both a missing key, where responseUrl stays
                            // null, and a value that is not a string.
                            if (responseUrl is string)
                                return new Uri(responseUrl as string);
                        }
                    }
                }
                catch (WebException ex)
                {
                    // The error reply, if one exists, is closed so its connection is released
                    // before the failure is logged.
                    response = ex.Response as HttpWebResponse;
                    if (null != response)
                        response.Close();
                    if (null != _sessionProvider)
                        _sessionProvider.LogMessage("Cannot obtain service adresses", LogSeverity.Error, ex:ex);
                }
                return null;
            });
        }

        /// <summary>
        /// Both lookups start at once and run in parallel. The region parameter is buddyCode, or
        /// empty when it is null. DiscoveryUrl comes from app settings, with a built-in default.
        /// provider must not be null, because the event subscription dereferences it.
        /// </summary>
        public static void Initialise(int? buddyCode, IClientServices provider)
        {
            var discovery = ConfigurationManager.AppSettings["DiscoveryUrl"] ?? "https://discovery.example";
            ServiceUrl = ProviderUtils.GetUriByBuddi($"{discovery}/WebService/GetUrl?url=Forms.WSGService&region={(buddyCode!=null? buddyCode.ToString():"")}");
            ImsUrl = ProviderUtils.GetUriByBuddi($"{discovery}/webservice/getUrl?url=1351&region={(buddyCode!= null ? buddyCode.ToString() : "")}");
            _sessionProvider = provider;
            // After a sign-in change the next request fetches a fresh token instead of reusing the
            // old one.
            _sessionProvider.SignInStatusChanged += (o, e) => _token = null;
        }
        //----------------------------------------------------
        private static string Token
        {
            // On first use this blocks on ServiceUrl.Result and asks the session provider for a
            // token for that address, so Initialise must have run.
            get 
            {
                if (null == _token)
                    _token =  _sessionProvider.GetToken(ServiceUrl.Result.ToString());
                return _token;
            }
        }
        //---------------------------------------------------
        static ProviderUtils()
        {
            // Runs before ProviderUtils is first used. It sets a validation callback for the whole
            // application domain that accepts a server certificate only when there are no SSL
            // policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
        }

        //---------------------------------------------------
        internal static Application CurrentApp
        {
            get
            {
                // Reuses the running WPF Application if there is one and otherwise creates one,
                // then keeps it for later reads.
                if (null == _app)
                    _app = Application.Current == null ? new Application() : Application.Current;
                return _app;
            }
        }
        private static Application _app;
        //---------------------------------------------------
        private static String UserAgent
        {
            get
            {
                if (null == _userAgent)
                {
                    var version = typeof(ProviderUtils).Assembly.GetName().Version;
                    _userAgent = $"Revit Integration {version}";
                }
                return _userAgent;
            }
        }
        //---------------------------------------------------
        public static IsrResponse SendRequest(string repository, string method, string url, string stringData = null, Hashtable extraHeaders = null, bool isBytes = false, bool isImage = false)
        {
            // Forwards every argument unchanged to SendRequestWithString.
            return SendRequestWithString(repository, method, url, stringData, extraHeaders, isBytes, isImage);
        }
        //---------------------------------------------------
        private static MemoryStream GetStreamCopy(Stream stream)
        {
            // Copies in 4096-byte blocks until Read returns 0; the final write of length 0 does
            // nothing. The returned stream is left at its end, so callers must seek to 0 before
            // reading.
            byte[] buffer = new byte[4096];
            MemoryStream binaryStream = new MemoryStream();
            int length;
            do
            {
                length = stream.Read(buffer, 0, buffer.Length);
                binaryStream.Write(buffer, 0, length);
            }
            while (length != 0);
            return binaryStream;
        }
        //---------------------------------------------------
        private static string RequestStringForRepository(string repository, string url)
        {
            // Base B with repository "R" and url "/X" gives B + "/sv1.0/Repositories/R/X", and an
            // empty repository gives B + "/X". url is appended as it is, so the caller supplies
            // any separators. Reading ServiceUrl.Result blocks until discovery finishes.
            string result = ServiceUrl.Result.ToString();
            if (!string.IsNullOrEmpty(repository))
                result += repositoriesPath + repository + url;
            else
                result += url;
            return result;

        }
        //---------------------------------------------------
        public static IsrResponse SendRequestWithString(string repository, string method, string url, string stringData, Hashtable extraHeaders = null, bool isBytes = false, bool isImage = false)
        {
            // Builds the request, writes the optional body, gets the reply even for HTTP error
            // statuses, and then fills an IsrResponse with text, bytes or an image.
            string requestString = RequestStringForRepository(repository, url);

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestString);
            
            httpWebRequest.Method = method;
            httpWebRequest.UserAgent = UserAgent;
            httpWebRequest.ContentType = "application/json";
            // Reading Token here may block on discovery and the session provider the first time.
            httpWebRequest.Headers.Add("Authorization", "Token " + Token);
            if (extraHeaders != null)
            {
                foreach (var item in extraHeaders.Keys)
                {
                    // Headers set by this method are skipped so callers cannot override them. Keys
                    // and values must be strings or the casts throw, and restricted headers such
                    // as Accept or Host make Headers.Add throw ArgumentException.
                    if (item as string == @"User-Agent" || item as string == @"Content-Type" || item as string == @"Authorization")
                        continue;
                    httpWebRequest.Headers.Add((string)item, (string)extraHeaders[item]);
                }
            }
            // Accept is a restricted header, so it is set through the property instead of
            // Headers.Add.
            httpWebRequest.Accept = "*/*";

            // The body is written only when stringData is not null, and before GetResponse.
            // Disposing the writer closes the request stream, which the request needs before it is
            // sent.
            if (null != stringData)
            {
                using (StreamWriter stOut = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    stOut.Write(stringData);
                }
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException exc)
            {
                // For HTTP error statuses the server's reply is in exc.Response and processing
                // goes on with it. With no reply, such as a failed connection, a bodyless result
                // is returned: 408 for a timeout and 500 otherwise.
                response = exc.Response as HttpWebResponse;
                if (null == response)
                    return new IsrResponse { StatusCode = exc.Status == WebExceptionStatus.Timeout ? HttpStatusCode.RequestTimeout : HttpStatusCode.InternalServerError };

                if (null != _sessionProvider)
                    _sessionProvider.LogMessage("Request failed:" + response.StatusCode.ToString(), LogSeverity.Error, ex: exc);

                // Dropping the token on 500 or 401 makes the next request fetch a new one.
                if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.Unauthorized)
                    _token = null;
            }
  
            // SkipToken and ETag are copied from the reply headers and are null when those headers
            // are absent.
            IsrResponse result = new IsrResponse { StatusCode = response.StatusCode, SkipToken=response.Headers["SkipToken"], ETag = response.Headers["ETag"] };

            using (Stream stream = response.GetResponseStream())
            {
                // Binary replies are copied into memory first. An image is decoded with OnLoad
                // caching, so decoding finishes in EndInit before the copy is disposed, and Freeze
                // lets the bitmap be used from other threads.
                if (isBytes)
                {
                    try
                    {
                        using (MemoryStream streamCopy = GetStreamCopy(stream))
                        {
                            streamCopy.Seek(0, SeekOrigin.Begin);
                            if (isImage)
                            {
                                var image = new BitmapImage();
                                image.BeginInit();
                                image.StreamSource = streamCopy;
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.EndInit();
                                image.Freeze();
                                result.Image = image;
                            }
                            else
                                result.File = streamCopy.ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On a read or decode failure both outputs are cleared and logged, but the
                        // status and headers are still returned.
                        result.Image = null;
                        result.File = null;
                        if (null != _sessionProvider)
                            _sessionProvider.LogMessage("Cant get responce stream", LogSeverity.Error, ex: ex);
                    }
                }
                else
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The text is read synchronously and wrapped in a completed task to
                            // match ResponseString's Task type, which the HttpClient paths fill
                            // with pending reads.
                            result.ResponseString = Task.FromResult(reader.ReadToEnd());
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ResponseString = null;
                        if (null != _sessionProvider)
                            _sessionProvider.LogMessage("Cant get responce stream", LogSeverity.Error, ex: ex);
                    }
                }
            }
            
            return result;
        }
        //---------------------------------------------------
        public static IsrResponse PostRequestWithFile(string repository, string method, string url, string data, string filename,string fileContent)
        {
            // Posts a multipart form with a JSON part named instance.json and a text part named
            // after the file. It blocks on Result, and ResponseString is the task reading the
            // reply body.
            using (var httpClient = new HttpClient())
            {
                using (var form = new MultipartFormDataContent())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Token);

                    var stringContent = new StringContent(data);
                    stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    form.Add(stringContent, "instance.json", "instance.json");

                    var fileStringContent = new StringContent(fileContent);
                    form.Add(fileStringContent, filename,filename);
                    string requestString = RequestStringForRepository(repository, url);
                    HttpResponseMessage response = httpClient.PostAsync(requestString, form).Result;
                    return new IsrResponse { StatusCode = response.StatusCode, ResponseString = response.Content.ReadAsStringAsync() };
                }
            }
        }
        //---------------------------------------------------
        public static IsrResponse SendChunkedFileRequest(string repository, string method, string url, string filename,string fileContent)
        {
           // The text is encoded as UTF-8 before the byte upload.
           return SendChunkedFileRequest(repository, method, url, filename, Encoding.UTF8.GetBytes(fileContent));
        }
        //---------------------------------------------------
        public static IsrResponse SendChunkedFileRequest(string repository, string method, string url, string filename, byte[] fileContent)
        {
            try
            {
                using (MemoryStream fileStream = new MemoryStream(fileContent))
                {
                    HttpResponseMessage response;
                    do
                    {
                        using (var httpClient = new HttpClient())
                        {
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Token " + Token);
                            Uri requestUri = new Uri(RequestStringForRepository(repository, url));
                            HttpContent content = new StringContent(@"");
                            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                            content.Headers.ContentDisposition.FileName = filename;
                            content.Headers.Add(@"Content-Range", string.Format(@"bytes */{0}", fileStream.Length));
                            response = httpClient.PutAsync(requestUri, content).Result;
                            // Any status other than 308 after the probe, for example an upload the
                            // server already has in full, ends without sending chunks.
                            if (response.StatusCode != (HttpStatusCode)308)
                            {
                                break;
                            }
                            byte[] chunkBuffer = new byte[32768];
                            while (response.StatusCode == (HttpStatusCode)308)
                            {
                                long newPosition = 0;
                                // Without a Range header the upload starts again from 0. A Range
                                // of "bytes=0-32767" moves the position to 32768.
                                if (response.Headers.Contains(@"Range"))
                                {
                                    string rangeString = response.Headers.GetValues(@"Range").First();
                                    var range = RangeHeaderValue.Parse(rangeString);
                                    newPosition = range.Ranges.First().To.Value + 1;
                                }
                                fileStream.Position = newPosition;
                                int readed = fileStream.Read(chunkBuffer, 0, chunkBuffer.Length);
                                content = new ByteArrayContent(chunkBuffer, 0, readed);
                                // For a 70000-byte file at position 65536, the read gets 4464
                                // bytes and the header is "bytes 65536-69999/70000".
                                content.Headers.ContentRange = new ContentRangeHeaderValue(newPosition, newPosition + readed - 1, fileStream.Length);

                                // If-Match is replaced each round with the latest ETag, so a
                                // change on the server gives 412, which restarts the outer loop.
                                httpClient.DefaultRequestHeaders.IfMatch.Clear();
                                httpClient.DefaultRequestHeaders.IfMatch.Add(response.Headers.ETag);

                                response = httpClient.PutAsync(requestUri, content).Result;
                            }
                        }
                    }
                    while (response.StatusCode == HttpStatusCode.PreconditionFailed);

                    IsrResponse result = new IsrResponse { StatusCode = response.StatusCode };
                    // The body is read only on 200; every other status, 201 included, returns only
                    // the status.
                    if (response.StatusCode == HttpStatusCode.OK)
                        result.ResponseString = response.Content.ReadAsStringAsync();
                    return result;
                }
            }
            catch (AggregateException ex)
            {
                if (null != _sessionProvider)
                    _sessionProvider.LogMessage("File upload failed", LogSeverity.Error, ex: ex);
            }
            return null;
        }

    }

    //-----------------------------------------------------------
    // helper class for significantly methods logging
    //-----------------------------------------------------------
    public class ScopesLogger : IDisposable
    {
        /// <summary>
        /// Nesting depth for each thread; it sets how many spaces indent each log line.
        /// </summary>
        [ThreadStatic]
        private static int level = 0;
        private readonly string _where;

        //-----------------------------------------------------------
        public ScopesLogger()
        {
            // Frame 1 is the method that created the logger. Its name, as "Type.Method", is logged
            // with "->" at the current depth, and the depth then goes up. It is meant for using
            // (new ScopesLogger()) { ... } blocks.
            StackTrace stackTrace = new StackTrace();

            if (stackTrace.FrameCount < 2)
                return;

            var method = stackTrace.GetFrame(1).GetMethod();

            if (null == method)
                return;

            if (method.DeclaringType != null)
                this._where = method.DeclaringType.Name;

            // When the method has no declaring type, the name simply starts with ".".
            this._where += @".";
            this._where += method.Name;

            if (null != ProviderUtils._sessionProvider)
                ProviderUtils._sessionProvider.LogMessage(new String(' ', level) + "->" + this._where);
            level++;
        }
        //-----------------------------------------------------------
        public void Dispose()
        {
            // Acts only when the constructor recorded a name, which keeps the depth counting
            // balanced. The "<-" line is logged before the decrement, so it is indented one space
            // more than its "->" line. Nested loggers must be disposed in reverse order to bring
            // the depth back.
            if (!string.IsNullOrEmpty(this._where))
            {
                if (null != ProviderUtils._sessionProvider)
                    ProviderUtils._sessionProvider.LogMessage(new String(' ', level) + "<-" + this._where);
                level--;
            }
        }
    }
}
