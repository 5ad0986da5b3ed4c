using System.Windows;
using IssuesPresentation.FormRender;
using IssuesProvider;
using IssuesProvider.IrsModel;

namespace IssuesPresentation
{
	/// <summary>
	/// What the issues of one project share: the application, the form page builder and the file
	/// picker.
	/// </summary>
	public class IssuesListViewModel
	{
		public IssuesListViewModel(IrsProject project)
		{
			Project = project;
			FormBuilder = new FormBuilder(project);
			SelectFileProvider = new SelectFileProvider();
		}

		public IrsProject Project { get; private set; }
		public FormBuilder FormBuilder { get; private set; }
		public SelectFileProvider SelectFileProvider { get; private set; }

		public Application CurrentApp
		{
			get { return ProviderUtils.CurrentApp; }
		}
	}
}
