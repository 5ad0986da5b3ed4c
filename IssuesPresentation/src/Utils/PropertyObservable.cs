using System.ComponentModel;

namespace IssuesPresentation.Utils
{
	/// <summary>
	/// Base of the view models: tells the view which property changed.
	/// </summary>
	public class PropertyObservable : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (null != handler)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
