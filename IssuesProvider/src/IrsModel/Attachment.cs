/*
 * Wraps one attachment record of an issue, whose Name and Caption live in the instance's property
 * dictionary. Getters read the dictionary and setters write into it, so any change only reaches
 * the server when the instance is sent later. The four-argument constructor builds a new record
 * with change state "new", tied to its issue through a relation. Issue.AddAttachment sends that
 * record and then wraps the server's returned instance with the other constructor. Image goes back
 * to IrsClient on every read, passing both the issue and this attachment.
 */
using System.Windows.Media.Imaging;

namespace IssuesProvider.IrsModel
{
    public class Attachment : BaseInstanceAdapter
    {
        /// <summary>
        /// Owning issue, needed alongside this attachment when the file is fetched through
        /// IrsClient.
        /// </summary>
        private readonly Issue _issue;

        /// <summary>
        /// Wraps an attachment instance already read from the service, used as is without copying
        /// its properties.
        /// </summary>
        public Attachment(Issue issue, Instance instance)
        {
            _instance = instance;
            _issue = issue;
        }

        public string Name
        {
            get
            {
                object val;
                // TryGetValue leaves val null for a missing key, so the getter returns null
                // instead of throwing; a value that is not a string also gives null.
                _instance.properties.TryGetValue("Name", out val);
                return val as string;
            }
            set
            {
                _instance.properties["Name"] = value;
            }
        }

        public string Caption
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("Caption", out val);
                return val as string;
            }
            set
            {
                _instance.properties["Caption"] = value;
            }
        }

        /// <summary>
        /// Builds an unsaved attachment in the issue's schema with Caption and Name set; Binding is
        /// added only when given.
        /// </summary>
        public Attachment(Issue issue, string fileName, string caption, string binding)
        {
            _issue = issue;
            _instance = new NewInstanceWithRelations
            {
                className = "Attachment",
                changeState = "new",
                schemaName = issue.Instance.schemaName,
                properties = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"Caption", caption},
                    {"Name", fileName}
                },
                relationshipInstances = new System.Collections.Generic.List<Relation>
                {
                    new Relation
                    {
                        // The relation is marked backward and points at the issue's moniker, so
                        // this record is the target side of the BaseAttachment link from the
                        // issue.
                        className = "BaseAttachment",
                        schemaName = issue.Instance.schemaName,
                        direction = "backward",
                        relatedInstance = issue.InstanceMoniker
                    }
                }
            };
            // A null or empty binding leaves the Binding key out entirely, rather than storing an
            // empty value.
            if (!string.IsNullOrEmpty(binding))
                _instance.properties.Add("Binding", binding);
        }

        public Attachment(Issue issue, string fileName)
            : this(issue, fileName, null, null)
        {
        }

        public BitmapImage Image
        {
            get
            {
                // Not cached: each read issues a new request with the thumbnail flag set to true.
                var response = IrsClient.GetAttachmentFile(_issue, this, true);
                return response.Image;
            }
        }

    }
}
