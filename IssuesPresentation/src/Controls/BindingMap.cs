using System.Collections.Generic;

namespace IssuesPresentation.Controls
{
	/// <summary>
	/// Which issue property each form element shows.
	/// </summary>
	public class BindingMap
	{
		private readonly Dictionary<string, string> _elementToProperty = new Dictionary<string, string>();

		public Dictionary<string, string> ElementToProperty
		{
			get { return _elementToProperty; }
		}

		/// <summary>
		/// The element's property, or null for an element that no data binding names.
		/// </summary>
		public string CreateElementBinding(string elementId)
		{
			string property;
			_elementToProperty.TryGetValue(elementId, out property);
			return property;
		}
	}
}
