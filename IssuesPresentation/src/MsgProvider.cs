using System;
using System.Windows;
using IssuesProvider;
using IssuesProvider.IrsModel;

namespace IssuesPresentation
{
	/// <summary>
	/// The host's messages, as IrsClient.MsgProvider holds them.
	/// </summary>
	internal static class MsgProvider
	{
		public static IntPtr MainWindow
		{
			get { return IrsClient.MsgProvider.MainWindow; }
		}

		public static void LogMessage(string message, LogSeverity severity = LogSeverity.Info, bool userVisible = false, Exception ex = null)
		{
			IrsClient.MsgProvider.LogMessage(message, severity, userVisible, ex);
		}

		public static MessageBoxResult MsgBox(string message, string caption, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Error)
		{
			return IrsClient.MsgProvider.MsgBox(message, caption, btn, image);
		}
	}
}
