/*
 * Serializes any sequence of instances into the same list wrapper that
 * BaseInstanceAdapter.AsJsonList uses, copying them into a new list first.
 */
using System.Web.Script.Serialization;

namespace IssuesProvider.IrsModel
{
    public static class InstanceExtenstions
    {
        public static string AsJson(this System.Collections.Generic.IEnumerable<Instance> instances)
        {
            var serializer = new JavaScriptSerializer();
            return
                serializer.Serialize(new InstanceListWrapper
                {
                    instances = new InstanceList
                    {
                        instances = new System.Collections.Generic.List<Instance>(instances)
                    }
                });
        }
    }
}
