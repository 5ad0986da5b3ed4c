using System.Collections.Generic;
using Microsoft.Win32;

namespace IssuesPresentation
{
	public class SelectFileProvider
	{
		/// <summary>
		/// The chosen file's path, or null when the dialog is cancelled.
		/// </summary>
		public string SelectFile(string title, string filterName, List<string> patterns)
		{
			var dialog = new OpenFileDialog { Title = title, Filter = filterName + "|" + string.Join(";", patterns) };
			return dialog.ShowDialog() == true ? dialog.FileName : null;
		}
	}
}
