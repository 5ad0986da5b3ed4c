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
			Closing += (sender, e) => e.Cancel = !CanClose(formVm);
		}

		/// <summary>
		/// With unsaved edits it asks whether to save them: Yes closes only when the save succeeds,
		/// No closes without saving, and Cancel keeps the window open.
		/// </summary>
		private static bool CanClose(IssueFormVm formVm)
		{
			if (!formVm.SaveCmd.CanExecute(null))
				return true;
			switch (MsgProvider.MsgBox(LocalizedStrings.IssueFormWindow_Closing_Save_the_changes_, LocalizedStrings.IssueFormVm_SaveCmdExecute_Save_Issue,
				MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
			{
				case MessageBoxResult.Yes:
					return formVm.Save(true);
				case MessageBoxResult.No:
					return true;
				default:
					return false;
			}
		}
	}
}
