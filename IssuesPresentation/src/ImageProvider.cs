using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace IssuesPresentation
{
	/// <summary>
	/// Captures the host's main window as it is on the screen.
	/// </summary>
	public class ImageProvider
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct Rect
		{
			public int Left, Top, Right, Bottom;
		}

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(IntPtr window, out Rect rect);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr handle);

		public bool CanProvideImage
		{
			get { return IntPtr.Zero != MsgProvider.MainWindow; }
		}

		public string ImageName
		{
			get { return "Capture.png"; }
		}

		public BitmapSource GetImage()
		{
			Rect rect;
			GetWindowRect(MsgProvider.MainWindow, out rect);
			using (var bitmap = new System.Drawing.Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top))
			{
				using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
					graphics.CopyFromScreen(rect.Left, rect.Top, 0, 0, bitmap.Size);
				var handle = bitmap.GetHbitmap();
				try
				{
					return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				}
				finally
				{
					DeleteObject(handle);
				}
			}
		}
	}
}
