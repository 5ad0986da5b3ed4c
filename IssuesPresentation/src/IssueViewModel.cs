using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IssuesPresentation.Utils;
using IssuesProvider.IrsModel;

namespace IssuesPresentation
{
	/// <summary>
	/// The shown issue. As the observer of the form's commands it refreshes what each ended command
	/// changed.
	/// </summary>
	public class IssueViewModel : PropertyObservable, ICommandObserver
	{
		private bool _haveEditingChanges;

		public IssueViewModel(Issue issue, IssuesListViewModel issuesListViewModel)
		{
			Issue = issue;
			IssuesListViewModel = issuesListViewModel;
		}

		public Issue Issue { get; private set; }
		public IssuesListViewModel IssuesListViewModel { get; private set; }

		/// <summary>
		/// An issue is new until the service has given it an id.
		/// </summary>
		public bool IsNew
		{
			get { return string.IsNullOrEmpty(Issue.Instance.instanceId); }
		}

		public bool HaveEditingChanges
		{
			get { return _haveEditingChanges; }
			set
			{
				_haveEditingChanges = value;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => HaveEditingChanges));
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSave));
			}
		}

		public bool CanSave
		{
			get { return HaveEditingChanges; }
		}

		// A new issue has no comments or attachments on the service yet.
		public IEnumerable<Comment> Comments
		{
			get { return IsNew ? new List<Comment>() : Issue.Comments; }
		}

		public IEnumerable<Attachment> Attachments
		{
			get { return IsNew ? new List<Attachment>() : Issue.Attachments; }
		}

		public bool SaveChanges()
		{
			var saved = Issue.UpdateServerCopy();
			if (saved)
				HaveEditingChanges = false;
			return saved;
		}

		public bool AddComment(string text)
		{
			return Issue.AddComment(text);
		}

		public bool AddAttachment(string name, string caption, byte[] data)
		{
			return Issue.AddAttachment(name, caption, data);
		}

		/// <summary>
		/// Loads the attachments again in the background, then tells the view on its dispatcher.
		/// </summary>
		public void ScheduleReloadAttachments()
		{
			Task.Factory.StartNew(() =>
			{
				Issue.ResetAttachments();
				// Reading them loads them here, off the dispatcher.
				Issue.Attachments.ToList();
				IssuesListViewModel.CurrentApp.Dispatcher.Invoke(() => OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Attachments)));
			});
		}

		#region ICommandObserver

		public bool? CanExecute(ObservableCommand command, object parameter)
		{
			return null;
		}

		public bool InitialiseParameter(ObservableCommand command, object parameter)
		{
			return true;
		}

		public bool WillStart(ObservableCommand command, object parameter)
		{
			return true;
		}

		public void Ended(ObservableCommand command, object parameter)
		{
			switch (command.Id)
			{
				case CommandIds.Save:
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsNew));
					break;
				case CommandIds.Reload:
					HaveEditingChanges = false;
					break;
				case CommandIds.AddComment:
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Comments));
					break;
				case CommandIds.AddAttachment:
				case CommandIds.CaptureAttachment:
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Attachments));
					break;
			}
		}

		#endregion
	}
}
