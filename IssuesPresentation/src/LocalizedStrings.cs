namespace IssuesPresentation
{
	internal static class LocalizedStrings
	{
		public static string Error { get { return "Error"; } }
		public static string IncorrectImageFormat { get { return "The image format is not supported."; } }
		public static string IssueViewModel_AddAttachment_Failed_to_create_attachment { get { return "Failed to create attachment"; } }
		public static string IssueFormVm_SaveCmdExecute_Save_Issue { get { return "Save Issue"; } }
		public static string IssueFormVm_SaveCmdExecute_Not_all_required_fields_are_filled_out_ { get { return "Not all required fields are filled out."; } }
		public static string IssueFormVm_SaveCmdExecute_Failed_to_save_the_changes { get { return "Failed to save the changes"; } }
		public static string IssueFormWindow_Closing_Save_the_changes_ { get { return "Do you want to save the changes to the issue?"; } }
		public static string IssueFormVm_AddAttachmentCmdExecute_Select_document_to_attach { get { return "Select document to attach"; } }
		public static string IssueFormVm_AddAttachmentCmdExecute_All_Files { get { return "All Files"; } }
		public static string IssueFormVm_AddAttachmentCmdExecute_Failed_to_create_the_attachment_ { get { return "Failed to create the attachment."; } }
		public static string IssueFormVm_CaptureAttachmentCmdExecute_Failed_to_create_the_attachment_ { get { return "Failed to create the attachment."; } }
	}
}
