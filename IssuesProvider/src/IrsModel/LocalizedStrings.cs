/*
 * Fixed English messages; the second is a format string filled with the issue as {0} and its class
 * as {1}.
 */
namespace IssuesProvider.IrsModel
{
    internal static class LocalizedStrings
    {
        public static string FailedToCreateAttachmentMessage { get { return "Failed to create the attachment: "; } }
        public static string FailedToGetNativeFormForIssue_0_ { get { return "Failed to get the native form for issue {0} of class {1}; another form of the class is shown."; } }
    }
}
