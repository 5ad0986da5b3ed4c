/*
 * Wraps one issue instance from a project. It reads and writes its subject, model and bounding box
 * through the property dictionary. Attachments and comments are loaded once through IrsClient and
 * cached; adding or removing either one clears the matching cache so the next read fetches it
 * again. FormDefinition picks the issue's form once from the project's definitions, matching the
 * linked form id. Before UpdateServerCopy sends the issue, PreparePropValuesToSaveRequest converts
 * dates, multi-value lists and empty strings into the forms sent to the server. Array-valued
 * properties that are not multi-value lists are treated as grid rows and turned into separate
 * instances for rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;

namespace IssuesProvider.IrsModel
{
    /// <summary>
    /// Point read from the BBoxLowElement or BBoxHighElement property.
    /// </summary>
    public struct Point3D
    {
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// Returned when a bounding-box property is missing; all three axes are double.MinValue.
        /// </summary>
        public static readonly Point3D NotSet = new Point3D{X = double.MinValue, Y = double.MinValue, Z = double.MinValue};

    }

    public struct Cube
    {
        public Point3D Min;
        public Point3D Max;

        /// <summary>
        /// Both corners are Point3D.NotSet.
        /// </summary>
        public static readonly Cube NotSet = new Cube{Min = Point3D.NotSet, Max = Point3D.NotSet};

    }

    public class Issue : BaseInstanceAdapter
    {
        private readonly IrsProject _project;

        /// <summary>
        /// Id of the Form instance this issue links to; FormDefinition uses it to choose among
        /// several definitions.
        /// </summary>
        private readonly string _formId;
        /// <summary>
        /// Caches of attachments and comments; null means "fetch on next read".
        /// </summary>
        private List<Attachment> _attachments;
        private List<Comment> _comments;
        
        /// <summary>
        /// Resolved once on first read and kept for the life of this object.
        /// </summary>
        private FormDefinition _formDefinition;

        public Issue(Instance instance, IrsProject project)
        {
            _instance = instance;
            _project = project;

            // Only instances that carry relations give a form id, taken from the first
            // relationship's related instance. Otherwise _formId stays null, and FormDefinition
            // falls back to the approved or first definition.
            var withRelations = instance as InstanceWithRelatedInstance;
            if (withRelations != null)
                if (withRelations.relationshipInstances.Any())
                {
                    _formId = withRelations.relationshipInstances.First().relatedInstance.instanceId;
                }
        }

        /// <summary>
        /// Builds an unsaved issue in DynamicSchema, filled from the form definition's
        /// classification and discipline, and linked forward through FormData to the Form instance
        /// with the definition's FormId.
        /// </summary>
        public Issue(string className, FormDefinition formdef, string subject, string model, IrsProject project)
        {
            _project = project;
            _formId = formdef.FormId;


            // One timestamp in round-trip format is used for both created and modified, so a new
            // issue has equal dates.
            var now = DateTime.Now.ToString("o");
            _instance = new NewInstanceWithRelations
            {
                className = className,
                schemaName = "DynamicSchema",
                changeState = "new",
                properties = new Dictionary<string, object>
                {
                    {"_Classification", formdef.Classification},
                    {"_Discipline", formdef.Discipline},
                    {"_ContainerId", model},
                    {"_Subject", subject},
                    {"_CreatedDate", now},
                    {"_ModifiedDate", now},
                    {"Closed", false}
                },
                relationshipInstances = new List<Relation>
                {
                    new Relation
                    {
                        className = "FormData",
                        schemaName = "DynamicSchema",
                        direction = "forward",
                        relatedInstance = new InstanceMoniker
                        {
                            className = "Form",
                            instanceId = formdef.FormId,
                            schemaName = "Forms_EC_Mapping"
                        }
                    }
                }
            };
        }

        public IrsProject Project
        {
            get
            {
                return _project;
            }
        }

        public IEnumerable<Attachment> Attachments
        {
            get
            {
                if (null == _attachments)
                {
                    var response = IrsClient.GetAttachmentByIssue(this);
                    // Keeps only related instances that are attachments, wraps each with this
                    // issue as owner, and caches the list until ResetAttachments, AddAttachment or
                    // RemoveAttachment clears it.
                    _attachments = response.Instances.Where(at => at.IsAttachment).Select(at => at.Attachment(this)).ToList();
                }
                return _attachments;
            }
        }

        /// <summary>
        /// Drops the loaded attachments, so the next read asks the service again.
        /// </summary>
        public void ResetAttachments()
        {
            _attachments = null;
        }

        public IEnumerable<Comment> Comments
        {
            get
            {
                if (null == _comments)
                {
                    var response = IrsClient.GetCommentByIssue(this);
                    // Comments come from the relationships of the first returned instance, keeping
                    // only related instances that are comments.
                    _comments = response.InstancesWithRelatedInstance.instances.First()
                        .relationshipInstances.Where(at => at.relatedInstance.IsComment)
                        .Select(at => at.relatedInstance.Comment).ToList();
                }
                return _comments;
            }
        }

        public IEnumerable<AuditRecord> AuditRecords
        {
            get
            {
                // Not cached: each read makes a new request. An empty response gives an empty
                // list.
                var response = IrsClient.GetAuditTrail(this);
                return response.InstancesWithRelatedInstance.instances.Any()
                              ? response.InstancesWithRelatedInstance.instances.First()
                                    .relationshipInstances.Where(at => at.relatedInstance.IsAuditRecord)
                                    .Select(at => at.relatedInstance.AuditRecord).ToList()
                              : new List<AuditRecord>();
            }
        }

        public bool AddComment(string text)
        {
            var comment = new Comment(this, text);
            var response = IrsClient.CreateComment(this, comment);
            // The cache is cleared whatever the response, so the next Comments read fetches the
            // list again.
            _comments = null;
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Two requests. First the attachment record is created, expecting 201 Created. Then the
        /// file bytes are uploaded against the instance the server returned, expecting 200 OK. Only
        /// if both succeed is the result true.
        /// </summary>
        public bool AddAttachment(string name, string caption, byte[] attachmentData, string binding)
        {
            var attachment = new Attachment(this, name, caption, binding);

            var response = IrsClient.CreateAttachment(this, attachment);
            if (response.StatusCode != HttpStatusCode.Created)
            {
                // The error body is read as a string dictionary; its errorMessage entry is logged
                // and shown.
                var responseRes = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(response.ResponseString.Result);
                // Dispatcher.Invoke runs the logging and the message box on the application's UI
                // thread and waits for them to finish.
                ProviderUtils.CurrentApp.Dispatcher.Invoke(new Action(()=>
                    {
                        ProviderUtils._sessionProvider.LogMessage(
                            LocalizedStrings.FailedToCreateAttachmentMessage + responseRes["errorMessage"],
                            LogSeverity.Warning, false, null);
                        IrsClient.MsgProvider.MsgBox(responseRes["errorMessage"],
                                                     LocalizedStrings.FailedToCreateAttachmentMessage,
                                                     MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }));
                return false;
            }
            
            // The returned instance carries the server-side identity, which the upload needs; the
            // locally built attachment is not used for it.
            var changedInstance = response.ChangedInstance;
            if (changedInstance.instanceAfterChange.IsAttachment)
            {
                // The cache is cleared only after a successful create, before the upload, so the
                // new record appears on the next read even if the upload fails.
                _attachments = null;
                var newAttachment = new Attachment(this, changedInstance.instanceAfterChange);
                return IrsClient.UpdateAttachmentFile(this, newAttachment, attachmentData).StatusCode ==
                       HttpStatusCode.OK;
            }
            // A created instance that is not an attachment gives false, and no file is uploaded.
            return false;
        }


        public bool AddAttachment(string name, string caption, byte[] attachmentData)
        {
            return AddAttachment(name, caption, attachmentData, null);
        }

        public bool RemoveAttachment(Attachment attachment)
        {
            var response = IrsClient.DeleteAttachment(this, attachment);
            // Cleared whatever the status code, so the next read reflects the server.
            _attachments = null;
            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool RemoveComment(Comment comment)
        {
            var response = IrsClient.DeleteComment(this, comment);
            _comments = null;
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Finds the project's issue class whose ClassName equals this instance's class name and
        /// gets its definitions. When exactly one exists it is used, even if its FormId differs
        /// from _formId. Otherwise the one matching _formId is used. If none matches, the first
        /// approved definition, or else the first one, is used and a warning is logged. Example:
        /// three definitions, none matching, the second approved: the second is chosen and the
        /// warning is logged. With no definitions the result stays null, so it is looked up again
        /// on the next read.
        /// </summary>
        public FormDefinition FormDefinition
        {
            get
            {
                if (null == _formDefinition)
                {
                    var cls = _project.GetIssueClasses().FirstOrDefault(c => c.ClassName == _instance.className);
                    var fds = _project.GetFormDefinitionByClass(cls);
                    _formDefinition = fds.Count == 1
                                          ? fds.First()
                                          : fds.FirstOrDefault(fd => fd.FormId == _formId);
                    if (_formDefinition == null)
                    {
                        _formDefinition = fds.FirstOrDefault(fd => fd.IsApproved);
                        if (_formDefinition == null)
                            _formDefinition = fds.FirstOrDefault();
                        ProviderUtils.CurrentApp.Dispatcher.Invoke(
                            new Action(
                                () =>
                                ProviderUtils._sessionProvider.LogMessage(
                                    string.Format(LocalizedStrings.FailedToGetNativeFormForIssue_0_,
                                                  _instance.properties["_IdNumber"], cls.DisplayName),
                                    LogSeverity.Warning, true, null)));
                    }
                }
                return _formDefinition;
            }
        }

        public string Subject
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("_Subject", out val);
                return val as string;
            }
            set
            {
                _instance.properties["_Subject"] = value;
            }
        }

        public string ModelName
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("_ContainerId", out val);
                return val as string;
            }
            set
            {
                _instance.properties["_ContainerId"] = value;
            }
        }

        /// <summary>
        /// Order matters: multi-value lists are joined before empty strings are nulled. An empty
        /// multi list becomes "" and then null, while [1, 2, 3] becomes "1,2,3" and is kept.
        /// </summary>
        internal void PreparePropValuesToSaveRequest()
        {
            ConvertDatesToString();
            ConvertMultToString();
            EmptyStringsToNulls();
        }
        
        private void ConvertDatesToString()
        {
            // Iterates over a copy, because assigning into the dictionary while enumerating it
            // would throw.
            foreach (var kvp in Instance.properties.ToList())
                if (kvp.Value is DateTime)
                    Instance.properties[kvp.Key] = ((DateTime) kvp.Value).ToString("o");
        }

        private void ConvertMultToString()
        {
            foreach (var kvp in Instance.properties.ToList())
                if ((kvp.Key.EndsWith("_multi") || kvp.Key.StartsWith("multi_")) && kvp.Value is System.Collections.ArrayList)
                {
                    var list = "";
                    bool first = true;
                    foreach (var i in kvp.Value as System.Collections.ArrayList)
                    {
                        if (!first)
                            list += ",";
                        list += i.ToString();
                        first = false;
                    }
                    Instance.properties[kvp.Key] = list;
                }
        }

        private void EmptyStringsToNulls()
        {
            foreach (var kvp in Instance.properties.ToList())
            {
                String s = kvp.Value as String;
                // Only exactly empty strings are replaced; whitespace-only strings are kept.
                if (s == string.Empty)
                    Instance.properties[kvp.Key] = null;
            }
        }

        public bool UpdateServerCopy()
        {
            // Mutates this instance's properties in place before sending, so local values stay in
            // their converted form afterwards.
            PreparePropValuesToSaveRequest();
            var response = IrsClient.UpdateIssue(this);
            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool Reload()
        {
            var response = IrsClient.GetIssue(this);
            // The wrapped instance is replaced only when the request succeeds and returns exactly
            // one instance. Cached attachments, comments and form definition are kept.
            if (response.StatusCode == HttpStatusCode.OK && response.Instances.Count() == 1)
            {
                _instance = response.Instances.First();
                return true;
            }
            return false;
        }

        private Point3D ToPoint(Dictionary<string, object> point)
        {
            return new Point3D
                {
                    X = Convert.ToDouble(point["x"]),
                    Y = Convert.ToDouble(point["y"]),
                    Z = Convert.ToDouble(point["z"])
                };
        }

        private Dictionary<string, object> FromPoint(Point3D point)
        {
            return new Dictionary<string, object>
                {
                    {"x", point.X},
                    {"y", point.Y},
                    {"z", point.Z}
                };
        }

        public Point3D MinPoint
        {
            get
            {
                // A missing property gives Point3D.NotSet instead of throwing.
                if (!_instance.properties.ContainsKey("BBoxLowElement"))
                    return Point3D.NotSet;
                return ToPoint(_instance.properties["BBoxLowElement"] as Dictionary<string, object>);
            }
            set
            {
                // Stores a new x/y/z dictionary, replacing any previous corner.
                _instance.properties["BBoxLowElement"] = FromPoint(value);
            }
        }

        public Point3D MaxPoint
        {
            get
            {
                if (!_instance.properties.ContainsKey("BBoxHighElement"))
                    return Point3D.NotSet;
                return ToPoint(_instance.properties["BBoxHighElement"] as Dictionary<string, object>);
            }
            set
            {
                _instance.properties["BBoxHighElement"] = FromPoint(value);
            }
        }

        /// <summary>
        /// Built from both corners on each read; setting it writes both properties.
        /// </summary>
        public Cube Cube
        {
            get
            {
                return new Cube
                    {
                        Min = MinPoint,
                        Max = MaxPoint
                    };
            }
            set
            {
                MinPoint = value.Min;
                MaxPoint = value.Max;
            }
        }

        public string GridItemsClass
        {
            get
            {
                // Builds all grid items just to take the class name of the first one; null when
                // there are no rows.
                var instance = GetGridItems().FirstOrDefault();
                if (null != instance)
                    return instance.className;
                return null;
            }
        }

        /// <summary>
        /// Every ArrayList property that is not a multi-value list is a grid. Each row dictionary
        /// becomes an instance built by Instance.FromPropertiesWithId from the property key, this
        /// issue's schema and the row. Example: a grid property with two rows gives two instances.
        /// </summary>
        public List<Instance> GetGridItems()
        {
            List<Instance> items = new List<Instance>();
            var gridProps = _instance.properties.Where(p => p.Value is System.Collections.ArrayList);
            foreach (var prop in gridProps)
                foreach (var row in prop.Value as System.Collections.ArrayList)
                {
                    // The multi check runs per row, so every row of a multi-value list is skipped.
                    if (prop.Key.EndsWith("_multi") || prop.Key.StartsWith("multi_"))
                        continue;
                    var gridItem = row as Dictionary<string, object>;
                    var instance = IssuesProvider.Instance.FromPropertiesWithId(prop.Key, Instance.schemaName, gridItem);
                    items.Add(instance);
                }
            return items;
        }

        public string AsJsonListForRender()
        {
            var serializer = new JavaScriptSerializer();
            // The issue instance comes first, followed by all its grid-row instances, in one list
            // for rendering.
            var instances = new List<Instance> {_instance};
            instances.AddRange(GetGridItems());
            return
                serializer.Serialize(new InstanceListWrapper
                {
                    instances = new InstanceList
                    {
                        instances = instances
                    }
                });
        }

    }
}
