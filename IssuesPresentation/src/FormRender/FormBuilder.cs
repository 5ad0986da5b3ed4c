using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using IssuesProvider.IrsModel;

namespace IssuesPresentation.FormRender
{
	/// <summary>
	/// Writes the page that shows an issue's form in the form window's browser, and fetches the
	/// form's static images beside it.
	/// </summary>
	public class FormBuilder
	{
		private readonly IrsProject _project;
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "IssueForms", Guid.NewGuid().ToString("N"));

		public FormBuilder(IrsProject project)
		{
			_project = project;
			Directory.CreateDirectory(_folder);
		}

		/// <summary>
		/// The page holds the form's controls, and the issue with its grid rows as the data its
		/// script fills them from; it returns the page's path.
		/// </summary>
		public string BuildFormPage(FormDefinition formDef, Issue issue)
		{
			var controls = new StringBuilder();
			foreach (XmlElement item in formDef.DefinitionXml.SelectNodes("/root/Form/Controls/item/Panel/Children/item/*"))
			{
				if (item.Name == "Image")
					controls.AppendLine("<tr><td colspan=\"2\"><img data-image=\"" + Encode(item.SelectSingleNode("ImageId").InnerText) + "\"></td></tr>");
				else if (item.Name == "LabeledControl")
					controls.AppendLine(Control(formDef.DefinitionXml, item));
			}
			string page;
			using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("FormPage.html")))
				page = reader.ReadToEnd();
			page = page.Replace("$WIDTH$", formDef.Form.Width.ToString())
				.Replace("$CONTROLS$", controls.ToString())
				.Replace("$DATA$", issue.AsJsonListForRender());
			var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".html");
			File.WriteAllText(path, page, Encoding.UTF8);
			return path;
		}

		/// <summary>
		/// A row of the form: the label and an input of the control's type, named by its property.
		/// A grid lists its columns in ListItems.
		/// </summary>
		private static string Control(XmlDocument definition, XmlElement control)
		{
			var elementId = control.SelectSingleNode("ElementId").InnerText;
			var property = Encode((definition.SelectSingleNode("/root/Form/DataBindings/item/DataBinding[ElementId='" + elementId + "']/Binding")
				?? control.SelectSingleNode("Binding")).InnerText);
			var label = control.SelectSingleNode("Label/Label/DisplayLabel");
			var listItems = control.SelectSingleNode("Control/ListItems");
			var items = null == listItems ? new string[0] : listItems.InnerText.Split(',').Select(Encode).ToArray();
			string input;
			switch (control.SelectSingleNode("Control").ChildNodes[0].Name)
			{
				case "Grid":
					input = "<table class=\"grid\" data-grid=\"" + property + "\" data-columns=\"" + string.Join(",", items) + "\"><tr><th>"
						+ string.Join("</th><th>", items) + "</th><th></th></tr></table><button type=\"button\" onclick=\"addRow(this.previousSibling)\">Add row</button>";
					break;
				case "ComboBox":
					input = "<select data-binding=\"" + property + "\"><option></option><option>" + string.Join("</option><option>", items) + "</option></select>";
					break;
				case "CheckBox":
					input = "<input type=\"checkbox\" data-binding=\"" + property + "\">";
					break;
				default:
					input = "<input type=\"text\" data-binding=\"" + property + "\">";
					break;
			}
			return "<tr><td>" + (null == label ? "" : Encode(label.InnerText)) + "</td><td>" + input + "</td></tr>";
		}

		private static string Encode(string text)
		{
			return WebUtility.HtmlEncode(text);
		}

		/// <summary>
		/// The local path of a static image of the form, fetched once from the service; empty
		/// when the service has none.
		/// </summary>
		public string GetImagePath(string imageId)
		{
			var path = Path.Combine(_folder, Path.GetFileName(imageId));
			if (!File.Exists(path))
			{
				var response = IrsClient.GetFormImage(_project, imageId);
				if (response.StatusCode != HttpStatusCode.OK || null == response.File)
					return string.Empty;
				File.WriteAllBytes(path, response.File);
			}
			return path;
		}
	}
}
