/*
 * Wraps a comment instance whose Text, Author and ModifiedDate are kept in its property
 * dictionary. One constructor wraps an instance read from the service, as Issue.Comments does. The
 * other builds a new "_Comment" record for Issue.AddComment. Setters only change the local
 * dictionary; nothing is sent until the instance is sent.
 */
namespace IssuesProvider.IrsModel
{
    public class Comment : BaseInstanceAdapter
    {
        public Comment(Instance instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Builds an unsaved comment in the issue's schema, related forward to the issue through
        /// _InstanceComments.
        /// </summary>
        public Comment(Issue issue, string text)
        {
            _instance = new NewInstanceWithRelations
            {
                className = "_Comment",
                changeState = "new",
                schemaName = issue.Instance.schemaName,
                properties = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"Text", text}
                },
                relationshipInstances = new System.Collections.Generic.List<Relation>
                {
                    new Relation
                    {
                        className = "_InstanceComments",
                        schemaName = issue.Instance.schemaName,
                        direction = "forward",
                        relatedInstance = issue.InstanceMoniker
                    }
                }
            };
        }

        public string Text
        {
            get
            {
                object val;
                // A missing key or a non-string value makes the getter return null.
                _instance.properties.TryGetValue("Text", out val);
                return val as string;
            }
            set
            {
                _instance.properties["Text"] = value;
            }
        }

        public string Author
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("Author", out val);
                return val as string;
            }
            set
            {
                _instance.properties["Author"] = value;
            }
        }

        /// <summary>
        /// The property name in the dictionary is "ModifiedDate", not the C# name.
        /// </summary>
        public System.DateTime DateModified
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("ModifiedDate", out val);
                var dateString = val as string;
                // Missing or non-string values give DateTime.MinValue; a string that cannot be
                // parsed throws FormatException.
                return dateString != null ? System.DateTime.Parse(dateString) : System.DateTime.MinValue;
            }
            set
            {
                // Written in the round-trip "o" format, which DateTime.Parse in the getter reads
                // back.
                _instance.properties["ModifiedDate"] = value.ToString("o");
            }
        }
    }
}
