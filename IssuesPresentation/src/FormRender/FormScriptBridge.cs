using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using IssuesProvider;

namespace IssuesPresentation.FormRender
{
	/// <summary>
	/// The form page's window.external: each edit comes as an instance's JSON and goes on to
	/// IssueFormVm.
	/// </summary>
	[ComVisible(true)]
	public class FormScriptBridge
	{
		private readonly IssueFormVm _formVm;

		public FormScriptBridge(IssueFormVm formVm)
		{
			_formVm = formVm;
		}

		public void ChangedInstance(string json)
		{
			_formVm.ChangedInstance = Parse(json);
		}

		public void AddGridInstance(string json)
		{
			_formVm.AddGridInstance(Parse(json));
		}

		public void RemoveGridInstance(string json)
		{
			_formVm.RemoveGridInstance(Parse(json));
		}

		public bool GetStaticImage(string imageId)
		{
			return _formVm.GetStaticImage(imageId);
		}

		private static Instance Parse(string json)
		{
			return new JavaScriptSerializer().Deserialize<Instance>(json);
		}
	}
}
