using System.Linq;
using IssuesPresentation.FormRender;
using IssuesProvider;
using IssuesProvider.IrsModel;

namespace IssuesPresentation
{
	/// <summary>
	/// The plug-in's start, which the host calls.
	/// </summary>
	public static class IssuesPlugin
	{
		/// <summary>
		/// Opens the form on a new issue of the repository's first issue class, with the class's
		/// approved form definition where it has one.
		/// </summary>
		public static void Start(IClientServices services, int? region, string repository)
		{
			IrsClient.Initialise(region, services);
			var project = new IrsProject(repository);
			var issueClass = project.GetIssueClasses().First();
			var formDefinitions = project.GetFormDefinitionByClass(issueClass);
			var formDefinition = formDefinitions.FirstOrDefault(fd => fd.IsApproved) ?? formDefinitions.First();
			var issue = new Issue(issueClass.ClassName, formDefinition, string.Empty, string.Empty, project);
			var formVm = new IssueFormVm(formDefinition) { ImageProvider = new ImageProvider() };
			new IssueFormWindow(formVm, new IssueViewModel(issue, new IssuesListViewModel(project))).Show();
		}
	}
}
