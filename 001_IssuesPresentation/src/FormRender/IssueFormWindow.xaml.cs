using System.Windows;

namespace IssuesPresentation.FormRender
{
	/// <summary>
	/// The issue form: the form page in the browser, and tabs of the issue's properties,
	/// comments, attachments and audit trail.
	/// </summary>
	public partial class IssueFormWindow : Window
	{
		public IssueFormWindow(IssueFormVm formVm, IssueViewModel issueViewModel)
		{
			InitializeComponent();
			formVm._web = Browser;
			formVm._auditTrailGrid = AuditTrailGrid;
			Browser.ObjectForScripting = new FormScriptBridge(formVm);
			formVm.IssueViewModel = issueViewModel;
			DataContext = formVm;
		}
	}
}
