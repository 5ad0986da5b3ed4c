using System.Net;

namespace IssuesProvider.IrsModel
{
    /// <summary>
    /// The calls of the issue service. Each is one request through ProviderUtils, under
    /// {service}/sv1.0/Repositories/{repository}, with "Authorization: Token ...":
    ///   GET    /Forms_EC_Mapping/FormDefinition           -> {"instances":[FormDefinition, ...]}
    ///   GET    /Forms_EC_Mapping/FormImage/{imageId}/$file -> the image's bytes
    ///   GET    /{schema}/{class}/{id}                      -> {"instances":[issue]}
    ///   POST   /{schema}/{class}       {"instance":issue} (changeState "new")      -> 200 {"changedInstance":{"change","instanceAfterChange"}}
    ///   POST   /{schema}/{class}/{id}  {"instance":issue} (changeState "modified") -> 200 {"changedInstance":...}
    ///   GET    /{schema}/{class}/{id}/Attachment           -> {"instances":[Attachment, ...]}
    ///   POST   /{schema}/Attachment    {"instance":attachment}                      -> 201 {"changedInstance":...}
    ///   PUT    /{schema}/Attachment/{id}/$file             -> the resumable upload of SendChunkedFileRequest, 200 when whole
    ///   GET    /{schema}/Attachment/{id}/$file             -> the file's bytes
    ///   DELETE /{schema}/Attachment/{id}                   -> 200
    ///   GET    /{schema}/{class}/{id}/_Comment             -> {"instances":[issue with "relationshipInstances":[{..., "relatedInstance":_Comment}, ...]]}
    ///   POST   /{schema}/_Comment      {"instance":comment}                         -> 200 {"changedInstance":...}
    ///   DELETE /{schema}/_Comment/{id}                     -> 200
    ///   GET    /{schema}/{class}/{id}/AuditRecord          -> as for comments, with AuditRecord related instances
    /// </summary>
    public static class IrsClient
    {
        private const string FormsPath = "/Forms_EC_Mapping/";

        public static IMessageProvider MsgProvider { get; private set; }

        public static void Initialise(int? region, IClientServices services)
        {
            ProviderUtils.Initialise(region, services);
            MsgProvider = services;
        }

        //---------------------------------------------------
        private static string InstanceUrl(Instance instance)
        {
            var url = "/" + instance.schemaName + "/" + instance.className;
            return string.IsNullOrEmpty(instance.instanceId) ? url : url + "/" + instance.instanceId;
        }
        //---------------------------------------------------
        public static IsrResponse GetFormDefinitions(IrsProject project)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(project.Repository, "GET", FormsPath + "FormDefinition");
        }

        public static IsrResponse GetFormImage(IrsProject project, string imageId)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(project.Repository, "GET", FormsPath + "FormImage/" + imageId + "/$file", isBytes: true);
        }
        //---------------------------------------------------
        public static IsrResponse GetIssue(Issue issue)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "GET", InstanceUrl(issue.Instance));
        }

        /// <summary>
        /// Creates an issue that has no id yet, and updates a loaded one. A created issue takes
        /// the id of the reply's changed instance.
        /// </summary>
        public static IsrResponse UpdateIssue(Issue issue)
        {
            using (new ScopesLogger())
            {
                var isNew = string.IsNullOrEmpty(issue.Instance.instanceId);
                issue.Instance.changeState = isNew ? "new" : "modified";
                var response = ProviderUtils.SendRequest(issue.Project.Repository, "POST", InstanceUrl(issue.Instance), issue.AsJson());
                if (isNew && response.StatusCode == HttpStatusCode.OK)
                    issue.Instance.instanceId = response.ChangedInstance.instanceAfterChange.instanceId;
                return response;
            }
        }
        //---------------------------------------------------
        public static IsrResponse GetAttachmentByIssue(Issue issue)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "GET", InstanceUrl(issue.Instance) + "/Attachment");
        }

        public static IsrResponse CreateAttachment(Issue issue, Attachment attachment)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "POST", InstanceUrl(attachment.Instance), attachment.AsJson());
        }

        public static IsrResponse UpdateAttachmentFile(Issue issue, Attachment attachment, byte[] data)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendChunkedFileRequest(issue.Project.Repository, "PUT", InstanceUrl(attachment.Instance) + "/$file", attachment.Name, data);
        }

        public static IsrResponse GetAttachmentFile(Issue issue, Attachment attachment, bool isImage)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "GET", InstanceUrl(attachment.Instance) + "/$file", isBytes: true, isImage: isImage);
        }

        public static IsrResponse DeleteAttachment(Issue issue, Attachment attachment)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "DELETE", InstanceUrl(attachment.Instance));
        }
        //---------------------------------------------------
        public static IsrResponse GetCommentByIssue(Issue issue)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "GET", InstanceUrl(issue.Instance) + "/_Comment");
        }

        public static IsrResponse CreateComment(Issue issue, Comment comment)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "POST", InstanceUrl(comment.Instance), comment.AsJson());
        }

        public static IsrResponse DeleteComment(Issue issue, Comment comment)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "DELETE", InstanceUrl(comment.Instance));
        }
        //---------------------------------------------------
        public static IsrResponse GetAuditTrail(Issue issue)
        {
            using (new ScopesLogger())
                return ProviderUtils.SendRequest(issue.Project.Repository, "GET", InstanceUrl(issue.Instance) + "/" + Instance.AuditRecordClass);
        }
    }
}
