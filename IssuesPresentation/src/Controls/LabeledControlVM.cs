using IssuesPresentation.Utils;

namespace IssuesPresentation.Controls
{
	/// <summary>
	/// One labelled control of the form, and the value of its property in the shown issue.
	/// </summary>
	public class LabeledControlVM : PropertyObservable
	{
		private IssueViewModel _dataConext;

		public LabeledControlVM(string elementId)
		{
			ElementId = elementId;
		}

		public string ElementId { get; private set; }
		public string DisplayLabel { get; set; }
		public string Type { get; set; }
		public string ValueBinding { get; set; }
		public string ListItemsRaw { get; set; }

		public IssueViewModel DataConext
		{
			get { return _dataConext; }
			set
			{
				_dataConext = value;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Value));
			}
		}

		public object Value
		{
			get
			{
				object value = null;
				if (null != _dataConext && null != ValueBinding)
					_dataConext.Issue.Instance.properties.TryGetValue(ValueBinding, out value);
				return value;
			}
		}
	}
}
