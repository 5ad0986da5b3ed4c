/*
 * Base for the model classes that wrap a service instance: derived constructors set _instance, and
 * this class turns it into a moniker or into JSON. AsJson wraps the instance alone, while
 * AsJsonList wraps it as a one-item instance list. Both use JavaScriptSerializer on the wrapper
 * types.
 */
using System.Web.Script.Serialization;

namespace IssuesProvider.IrsModel
{
    public class BaseInstanceAdapter
    {
        /// <summary>
        /// Set by each derived constructor; Issue.Reload and FormDefinition.ResetToInstance replace
        /// it later.
        /// </summary>
        protected Instance _instance;

        public InstanceMoniker InstanceMoniker
        {
            get
            {
                if (null == _instance)
                    return null;
                // A new moniker on each call, copying the class name, id and schema name, so other
                // instances can reference this one in their relations.
                return new InstanceMoniker
                {
                    className = _instance.className,
                    instanceId = _instance.instanceId,
                    schemaName = _instance.schemaName
                };
            }
        }

        public string AsJson()
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(new InstanceWrapper { instance = _instance });
        }

        /// <summary>
        /// Virtual, so a subclass can send a different list shape; the base sends a list holding
        /// only this instance.
        /// </summary>
        public virtual string AsJsonList()
        {
            var serializer = new JavaScriptSerializer();
            return
                serializer.Serialize(new InstanceListWrapper
                {
                    instances = new InstanceList
                    {
                        instances = new System.Collections.Generic.List<Instance> { _instance }
                    }
                });
        }

        public Instance Instance
        {
            get { return _instance; }
        }

    }
}
