/*
 * Records one property change as three strings: the property name and its old and new values. They
 * come either as direct constructor arguments or from a dictionary under the keys Property,
 * OldValue and NewValue, and cannot be set from outside the class.
 */
namespace IssuesProvider.IrsModel
{
    using System.Collections.Generic;

    public class PropertyChangeWrapper
    {
        public PropertyChangeWrapper( string property, string oldValue, string newValue )
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public PropertyChangeWrapper( Dictionary<string, object> propertyChangeDetails )
        {
            Property = GetValue( propertyChangeDetails, "Property" );
            OldValue = GetValue( propertyChangeDetails, "OldValue" );
            NewValue = GetValue( propertyChangeDetails, "NewValue" );
        }

        public string Property { get; private set; }

        public string OldValue { get; private set; }

        public string NewValue { get; private set; }

        /// <summary>
        /// Returns null when the key is absent or its value is not a string.
        /// </summary>
        private string GetValue( Dictionary<string, object> propertyChangeDetails, string key )
        {
            object value;
            if( propertyChangeDetails.TryGetValue( key, out value ) )
                return value as string;
            return null;
        }
    }
}
