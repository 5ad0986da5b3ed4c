namespace IssuesPresentation.Utils
{
	/// <summary>
	/// Tells an ICommandObserver which command it is asked about.
	/// </summary>
	public enum CommandIds
	{
		Save,
		Reload,
		AddComment,
		AddAttachment,
		CaptureAttachment,
		ReloadAttachments
	}
}
