/*
 * Wraps a form definition instance. Its metadata properties and a JSON definition string are read
 * from the instance. The JSON is exposed two ways: as an XmlDocument built once and cached, and as
 * a DefForm deserialized fresh on every read. ResetToInstance swaps the wrapped instance and
 * clears the cached XML so it is rebuilt from the new definition. Issue.FormDefinition picks one
 * of these per issue by form id and approval status.
 */
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace IssuesProvider.IrsModel
{
    /// <summary>
    /// Target for JavaScriptSerializer: the definition JSON must have a top-level "Form" key for
    /// Form to be filled.
    /// </summary>
    public class DefFormWrapper
    {
        private DefForm _form;

        public DefForm Form
        {
            get { return _form; }
            set { _form = value; }
        }
    }

    public class FormDefinition : BaseInstanceAdapter
    {
        /// <summary>
        /// Lazily built from DefinitionString; null means it has not been built, or it was reset.
        /// </summary>
        private XmlDocument _definitionXml;

        public FormDefinition(Instance instance)
        {
            _instance = instance;
        }

        public string Name
        {
            // Unlike the other adapters, these getters use the indexer, so a missing key throws
            // KeyNotFoundException instead of giving null.
            get { return _instance.properties["Name"] as string; }
        }

        public string ClassName
        {
            get { return _instance.properties["ClassName"] as string; }
        }

        public string Discipline
        {
            get { return _instance.properties["Discipline"] as string; }
        }

        public string Classification
        {
            get
            {
                return _instance.properties["Classification"] as string;
            }
        }

        public string ClassDisplayLabel
        {
            get { return _instance.properties["ClassDisplayLabel"] as string; }
        }

        public string FormId
        {
            get { return _instance.properties["FormId"] as string; }
        }

        public bool IsApproved
        {
            get
            {
                object val;
                // A missing Status, or any value other than the exact string "Approved", gives
                // false.
                if (_instance.properties.TryGetValue("Status", out val))
                    return val.ToString() == "Approved";
                else return false;
            }
        }

        public XmlDocument DefinitionXml
        {
            get
            {
                if (null == _definitionXml)
                {
                    // The JSON text is read through the JSON-to-XML mapping reader, with default
                    // quotas, into an XDocument and then converted to an XmlDocument. This happens
                    // only on the first read.
                    _definitionXml = XDocument.Load(
                        JsonReaderWriterFactory.CreateJsonReader(
                            Encoding.UTF8.GetBytes(DefinitionString), new XmlDictionaryReaderQuotas())).ToXmlDocument();
                }

                return _definitionXml;
            }
        }

        public string DefinitionString
        {
            get { return _instance.properties["Definition"] as string; }
        }

        public DefForm Form
        {
            get
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Not cached: every read deserializes the definition again and returns a new
                // DefForm.
                return serializer.Deserialize<DefFormWrapper>(DefinitionString).Form;
            }
        }

        public void ResetToInstance(Instance newInstance)
        {
            _instance = newInstance;
            // Clearing the cache makes the next DefinitionXml read rebuild it from the new
            // instance's Definition.
            _definitionXml = null;
        }
    }
}
