/*
 * Read-only view of one audit trail entry: who recorded it, when, the action and the property
 * changes it lists. Issue.AuditRecords builds these from the related instances the service
 * returns. Every getter reads the instance's property dictionary and falls back to null, MinValue
 * or an empty list when a key is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IssuesProvider.IrsModel
{
    public class AuditRecord : BaseInstanceAdapter
    {
        public AuditRecord(Instance instance)
        {
            _instance = instance;
        }

        public string RecordBy
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("RecordBy", out val);
                return val as string;
            }
        }

        public string RecordById
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("RecordById", out val);
                return val as string;
            }
        }

        public DateTime RecordDate
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("RecordDate", out val);
                var dateString = val as string;
                // A missing or non-string value gives DateTime.MinValue; a string DateTime.Parse
                // cannot read throws FormatException.
                return dateString != null ? DateTime.Parse(dateString) : DateTime.MinValue;
            }
        }

        public string Action
        {
            get
            {
                object val;
                _instance.properties.TryGetValue("Action", out val);
                return val as string;
            }
        }

        public List<PropertyChangeWrapper> Changes
        {
            get
            {
                object val;
                // Values must be an enumerable of Dictionary<string, object>, one per changed
                // property; Cast throws InvalidCastException on any other item type.
                if (_instance.properties.TryGetValue("Values", out val))
                {
                    var list = val as IEnumerable;
                    if (null == list)
                        return new List<PropertyChangeWrapper>();

                    return
                        list.Cast<Dictionary<string, object>>()
                            .Select(v => new PropertyChangeWrapper(v)).ToList();
                }
                // A new list is built on every read, so changes to it do not reach the instance.
                return new List<PropertyChangeWrapper>();
            }
        }
    }
}
