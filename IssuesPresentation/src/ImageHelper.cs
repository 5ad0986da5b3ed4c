namespace IssuesPresentation
{
	public static class ImageHelper
	{
		/// <summary>
		/// File patterns of the formats that BitmapImage decodes.
		/// </summary>
		public static readonly string[] SupportedImgExt =
			{ "*.bmp", "*.dib", "*.gif", "*.ico", "*.jpg", "*.jpeg", "*.jpe", "*.png", "*.tif", "*.tiff", "*.wdp", "*.jxr" };
	}
}
