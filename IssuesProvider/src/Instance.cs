using System.Collections.Generic;
using System.Web.Script.Serialization;
using IssuesProvider.IrsModel;

namespace IssuesProvider
{
    /// <summary>
    /// Names one instance of the service; the lower-case names are those of the JSON.
    /// </summary>
    public class InstanceMoniker
    {
        public string className { get; set; }
        public string instanceId { get; set; }
        public string schemaName { get; set; }
    }
    //---------------------------------------------------------------------------
    public class Instance : InstanceMoniker
    {
        internal const string AuditRecordClass = "AuditRecord";

        public Dictionary<string, object> properties { get; set; }
        public string changeState { get; set; }

        [ScriptIgnore]
        public bool IsAttachment { get { return className == "Attachment"; } }

        public Attachment Attachment(Issue issue)
        {
            return new Attachment(issue, this);
        }

        [ScriptIgnore]
        public bool IsComment { get { return className == "_Comment"; } }

        [ScriptIgnore]
        public Comment Comment { get { return new Comment(this); } }

        [ScriptIgnore]
        public bool IsAuditRecord { get { return className == AuditRecordClass; } }

        [ScriptIgnore]
        public AuditRecord AuditRecord { get { return new AuditRecord(this); } }

        /// <summary>
        /// A grid row as an instance: its "id" is the instance id, and the row's own dictionary
        /// is its properties, so edits of the instance change the row.
        /// </summary>
        public static Instance FromPropertiesWithId(string className, string schemaName, Dictionary<string, object> row)
        {
            return new Instance
            {
                className = className,
                schemaName = schemaName,
                instanceId = row["id"].ToString(),
                properties = row
            };
        }
    }
}
