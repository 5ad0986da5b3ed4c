/*
 * Carries one reply of the issue service: its status, its body as a pending text task, paging and
 * version tokens, and any image or file bytes, with typed views parsed from the JSON body.
 */
using System.Net;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;

namespace IssuesProvider
{
    /// <summary>
    /// The service's answer to one request; the JSON views read ResponseString again on each read.
    /// </summary>
    public class IsrResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public Task<string> ResponseString { get; set; }
        public string SkipToken { get; set; }
        public string ETag { get; set; }
        public BitmapImage Image { get; set; }
        public byte[] File { get; set; }

        public InstanceList Instances
        {
            get { return Deserialize<InstanceList>(); }
        }

        public InstancesWithRelInstancesList InstancesWithRelatedInstance
        {
            get { return Deserialize<InstancesWithRelInstancesList>(); }
        }

        public ChangedInstance ChangedInstance
        {
            // The body nests the change in a changedInstance member.
            get { return Deserialize<ChangedInstanceWrapper>().changedInstance; }
        }

        private T Deserialize<T>()
        {
            // Result waits for the body; each view read parses the whole text again into new
            // objects.
            return new JavaScriptSerializer().Deserialize<T>(ResponseString.Result);
        }
    }
}
