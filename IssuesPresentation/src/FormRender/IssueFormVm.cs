/*
 * Turns an XML form definition into editors for one issue and keeps the issue's data in step with
 * an HTML form shown in a browser. The constructor starts a background task that parses the XML
 * into a binding map, display labels and editor view models. Setting IssueViewModel waits on that
 * task to bind the editors and fill PropertyWithValues, and it also creates the commands, loads
 * the grid rows and renders the page. Edits come back through ChangedInstance, and UpdateInstance
 * merges them into the issue before Save checks required fields. IssueViewModel must be set before
 * any command, CommentToAdd or Save is used, because the commands are created only there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Xml;
using IssuesPresentation.Controls;
using IssuesPresentation.Utils;
using IssuesProvider;
using IssuesProvider.IrsModel;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Collections;
using System.Windows;
using System.Threading.Tasks;


namespace IssuesPresentation.FormRender
{
	public class IssueFormVm: PropertyObservable
	{
		#region -- Properties --

		/// <summary>
		/// The setter stores an instance whose class equals the issue's class whole, for
		/// UpdateInstance to merge later. Any other instance is treated as a grid row: its
		/// properties are copied into the GridInstances entry with the same instanceId, and an
		/// unmatched id is ignored. In both cases the issue is flagged as having editing changes.
		/// </summary>
		public Instance ChangedInstance
		{
			get { return _changedInstance; }
			set
			{
				if (value.className == IssueClassName)
					_changedInstance = value;
				else
				{
					var foundInstance = GridInstances.FirstOrDefault(i => i.instanceId == value.instanceId);

					if (null != foundInstance)
						foreach (var pair in value.properties)
							foundInstance.properties[pair.Key] = pair.Value;
				}
				if (null != IssueViewModel)
					IssueViewModel.HaveEditingChanges = true;
			}
		}

		/// <summary>
		/// Taken from the issue instance's class name when IssueViewModel is set, and null when it
		/// is cleared.
		/// </summary>
		private string IssueClassName { get; set; }
		
		/// <summary>
		/// Replaced from Issue.GetGridItems whenever IssueViewModel is set and on revert.
		/// </summary>
		public List<Instance> GridInstances { get; set; }

		/// <summary>
		/// Only the id, class and schema are copied, the latter two from the instance's "class" and
		/// "schema" properties. The properties start with just "id", so UpdateFromGrid can match
		/// the row by id.
		/// </summary>
		public void AddGridInstance(Instance instance)
		{
			GridInstances.Add(new Instance
			{
				instanceId = instance.instanceId,
				className = instance.properties["class"].ToString(),
				schemaName = instance.properties["schema"].ToString(),
				properties = new Dictionary<string, object>() { { "id", instance.instanceId } }
			});
		}

		/// <summary>
		/// Removes the first row with the same instanceId, and does nothing when there is none.
		/// </summary>
		public void RemoveGridInstance(Instance instance)
		{
			var foundInstance = GridInstances.FirstOrDefault(i => i.instanceId == instance.instanceId);

			if (null != foundInstance)
				GridInstances.Remove(foundInstance);
		}

		public ImageProvider ImageProvider { get; set; }

		#region commands

		public ObservableCommand SaveCmd { get; set; }
		public ObservableCommand RevertCmd { get; set; }
		public ObservableCommand AddCommentCmd { get; set; }
		public ObservableCommand AddAttachmentCmd { get; set; }
		public ObservableCommand CaptureAttachmentCmd { get; set; }
		public ObservableCommand ReloadAttachmentsCmd { get; set; }

		#endregion
		/// <summary>
		/// These hold one lock object per image id, so concurrent GetStaticImage calls for one id
		/// resolve its path once while different ids run in parallel. _imagePaths caches the
		/// resolved paths.
		/// </summary>
		private readonly ConcurrentDictionary<string, object> _imageSync = new ConcurrentDictionary<string, object>();
		private readonly ConcurrentDictionary<string, string> _imagePaths = new ConcurrentDictionary<string, string>();
		/// <summary>
		/// The UI binds to this one collection instance, so it is cleared and refilled rather than
		/// replaced.
		/// </summary>
		private ObservableCollection<LabeledControlVM> _propertyWithValues = new ObservableCollection<LabeledControlVM>();

		/// <summary>
		/// The background task must run BuildBindingMap before BuildControls, because the editors
		/// take their ValueBinding from the binding map. The handler is kept in a field so the same
		/// delegate can later be unsubscribed.
		/// </summary>
		public IssueFormVm(FormDefinition formDef)
		{
			_formDef = formDef;
			_modelPropertyChanged = issueViewModel_PropertyChanged;
			_initEditors = Task.Factory.StartNew(() =>
			{
				BuildBindingMap();
				BuildControls();
			});

			AuditTrailVm = new AuditTrailVm();
		}

		public AuditTrailVm AuditTrailVm { get; set; }

		internal DataGrid _auditTrailGrid;

		/// <summary>
		/// Each DataBinding item maps its ElementId to its Binding property name, and the first
		/// label for a binding wins. LabeledControl items found anywhere then add labels for
		/// bindings that still have none, minus any trailing colon. For example "Title: " trims to
		/// "Title:", which ends with ':', so the substring before index 5 gives "Title". These
		/// labels are later passed to AuditTrailVm.Init.
		/// </summary>
		private void BuildBindingMap()
		{
			_bindingsMap = new BindingMap();
			_propNames = new Dictionary<string, string>();
			var mgr = new XmlNamespaceManager(_formDef.DefinitionXml.NameTable);
			var dataBindings =
				_formDef.DefinitionXml.SelectNodes("/root/Form/DataBindings/item/DataBinding", mgr);
			if (dataBindings == null)
				return;
			foreach (XmlElement dataBinding in dataBindings)
			{
				if( null == dataBinding)
					continue;
				var binding =
					(dataBinding.SelectSingleNode("Binding", mgr)).InnerText;
				var elementID =
					(dataBinding.SelectSingleNode("ElementId", mgr)).InnerText;
				var displayLabel = dataBinding.SelectSingleNode("DisplayLabel", mgr);
				if (displayLabel != null && !_propNames.ContainsKey(binding))
					_propNames.Add(binding, displayLabel.InnerText);

				_bindingsMap.ElementToProperty.Add(elementID, binding);
			}

			var controls = _formDef.DefinitionXml.SelectNodes("//item/LabeledControl", mgr);
			foreach (XmlElement control in controls)
			{
				if (control == null)
					continue;
				var binding =
					(control.SelectSingleNode("Binding", mgr)).InnerText;
				var displayLabel = control.SelectSingleNode("DisplayLabel", mgr);
				if (displayLabel != null && !_propNames.ContainsKey(binding))
				{
					var display = displayLabel.InnerText;
					display = display.TrimEnd().EndsWith(":") ? display.Substring(0, display.LastIndexOf(':')) : display;
					_propNames.Add(binding, display);
				}
			}
		}

		/// <summary>
		/// One LabeledControlVM is built per LabeledControl in the panel children. Its Type is the
		/// name of the first child element under Control, and its label loses a trailing colon the
		/// same way as in BuildBindingMap. The change notifications are raised from the background
		/// task.
		/// </summary>
		private void BuildControls()
		{
			PropertyEditors = new List<LabeledControlVM>();
			var mgr = new XmlNamespaceManager(_formDef.DefinitionXml.NameTable);
			var controls =
				_formDef.DefinitionXml.SelectNodes("/root/Form/Controls/item/Panel/Children/item/LabeledControl", mgr);
			if (controls == null)
				return;
			foreach (XmlElement control in controls)
			{
				if (null == control)
					continue;
				var elementID
					= (control.SelectSingleNode("ElementId", mgr)).InnerText;
				var displayLabelString
					= (control.SelectSingleNode("Label/Label/DisplayLabel", mgr)).InnerText;
				var controlType
					= (control.SelectSingleNode("Control", mgr)).ChildNodes[0].Name;

				var vm = new LabeledControlVM(elementID)
					{
						DisplayLabel
							=
							displayLabelString.TrimEnd().EndsWith(":")
								? displayLabelString.Substring(0, displayLabelString.LastIndexOf(':'))
								: displayLabelString,
						Type = controlType,
						ValueBinding = _bindingsMap.CreateElementBinding(elementID)
					};

				// The list items are kept as raw text, and only when the node exists.
				var listItems = control.SelectSingleNode("Control/ListItems", mgr);
				if (null != listItems)
					vm.ListItemsRaw = listItems.InnerText;
				PropertyEditors.Add(vm);
			}
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => PropertyEditors));
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => PropertyWithValues));
		}

		/// <summary>
		/// Each command gets its can-execute and execute handlers, the issue view model and a
		/// command id. They are recreated every time IssueViewModel is set, so they stay null until
		/// then.
		/// </summary>
		private void CreateCommands()
		{
			SaveCmd = new ObservableCommand(SaveCmdCanExecute, SaveCmdExecute, IssueViewModel, CommandIds.Save);
			RevertCmd = new ObservableCommand(RevertCmdCanExecute, RevertCmdExecute, IssueViewModel, CommandIds.Reload);
			AddCommentCmd = new ObservableCommand(AddCommentCmdCanExecute, AddCommentCmdExecute, IssueViewModel, CommandIds.AddComment);
			AddAttachmentCmd = new ObservableCommand(AddAttachmentCmdCanExecute, AddAttachmentCmdExecute, IssueViewModel, CommandIds.AddAttachment);
			CaptureAttachmentCmd = new ObservableCommand(CaptureAttachmentCmdCanExecute, CaptureAttachmentCmdExecute, IssueViewModel, CommandIds.CaptureAttachment);
			ReloadAttachmentsCmd = new ObservableCommand(ReloadAttachmentsCmdCanExecute, ReloadAttachmentsCmdExecute, IssueViewModel, CommandIds.ReloadAttachments);
		}

		public ObservableCollection<LabeledControlVM> PropertyWithValues
		{
			get
			{
				return _propertyWithValues;
			}
		}

		public string HtmlFormPath { get; private set; }

		public IssueViewModel IssueViewModel
		{
			get { return _issueViewModel; }
			set
			{
				// The early return on the same value avoids subscribing the handler twice.
				if (_issueViewModel == value)
					return;
				if (_issueViewModel != null)
					_issueViewModel.PropertyChanged -= _modelPropertyChanged;
				_issueViewModel = value;
				if (_issueViewModel != null)
					_issueViewModel.PropertyChanged += _modelPropertyChanged;

				// Runs after the background editor build, so PropertyEditors exists before
				// DataConext is set. PropertyWithValues is bound to the UI, so it is rebuilt on
				// the dispatcher and keeps only editors with a non-empty string value. The audit
				// trail is initialised there too, once the labels of the binding map exist.
				_initEditors.ContinueWith(t =>
				{
					PropertyEditors.ForEach(pe => pe.DataConext = value);
					ProviderUtils.CurrentApp.Dispatcher.Invoke(() =>
					{
						_propertyWithValues.Clear();
						foreach (var pe in PropertyEditors.ToList().Where(pe => pe != null && !string.IsNullOrEmpty(pe.Value as string)))
							_propertyWithValues.Add(pe);
						AuditTrailVm.Init(value, _auditTrailGrid, _propNames);
					});
				});
				// These steps run at once, possibly before the continuation above has bound the
				// editors.
				CreateCommands();
				IssueClassName = null != value ? value.Issue.Instance.className : null;
				GridInstances = null != value ? value.Issue.GetGridItems() : null;
				// The page is rendered only once a browser has been attached through _web.
				if(_issueViewModel != null && null != _web)
				{
					ShowFormPage();
				}
			}
		}

		/// <summary>
		/// Builds the issue's form page and shows it in the browser.
		/// </summary>
		private void ShowFormPage()
		{
			// Backslashes become forward slashes before navigating, so "C:\tmp\f.html" turns into
			// "C:/tmp/f.html".
			HtmlFormPath = _issueViewModel.IssuesListViewModel.FormBuilder.BuildFormPage(_formDef, _issueViewModel.Issue).Replace('\\', '/');
			_web.Navigate(HtmlFormPath);
		}

		/// <summary>
		/// Only CanSave changes are handled. The Save and Revert commands are re-evaluated on the
		/// application dispatcher.
		/// </summary>
		void issueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == PropertySupport.ExtractPropertyName(() => IssueViewModel.CanSave))
			{
				if (null != IssueViewModel)
					IssueViewModel.IssuesListViewModel.CurrentApp.Dispatcher.Invoke(
						() =>
						{
							SaveCmd.RaiseCanExecuteChanged();
							RevertCmd.RaiseCanExecuteChanged();
						});
			}
		}

		/// <summary>
		/// The setter re-evaluates AddCommentCmd, so the commands must already exist.
		/// </summary>
		public string CommentToAdd
		{
			get { return _commentToAdd; }
			set
			{
				_commentToAdd = value;
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CommentToAdd));
				AddCommentCmd.RaiseCanExecuteChanged();
			}
		}

		#endregion

        #region -- Data Members

        private readonly FormDefinition _formDef;
        private BindingMap _bindingsMap;
        private Dictionary<string, string> _propNames;
        /// <summary>
        /// Set by the view. While it is null no form page is shown.
        /// </summary>
        internal WebBrowser _web;
        private Instance _changedInstance;
        /// <summary>
        /// The IssueViewModel setter chains its editor binding onto this task.
        /// </summary>
        private readonly Task _initEditors;


        private IssueViewModel _issueViewModel;
        private List<LabeledControlVM> _propertyEditors;

        private PropertyChangedEventHandler _modelPropertyChanged;
        private string _commentToAdd;

        #endregion

		public List<LabeledControlVM> PropertyEditors
		{
			get { return _propertyEditors; }
			set { _propertyEditors = value; }
		}

        #region -- Public Methods --
		/// <summary>
		/// The cache is checked again under the per-id lock, so only one caller asks FormBuilder
		/// for a given id. The method returns true when the path is cached or resolved now, and
		/// false when FormBuilder returns an empty path. A failed lookup is not cached, so the next
		/// call tries again.
		/// </summary>
		public bool GetStaticImage(string imageId)
		{
			string urlPath;
			lock(_imageSync.GetOrAdd(imageId, id => new object()))
			{
				if (_imagePaths.ContainsKey(imageId))
					return true;
				urlPath = _issueViewModel.IssuesListViewModel.FormBuilder.GetImagePath(imageId);
				if(string.IsNullOrEmpty(urlPath))
					return false;
				_imagePaths[imageId] = urlPath;
			}
			return true;
		}

		/// <summary>
		/// The page's "blur" script runs first, before the changes are read, and a failure there is
		/// only logged. Changed issue properties are then copied into the issue instance.
		/// _CreatedDate is never overwritten, and a changed _ModifiedDate is replaced by the
		/// current local time in round-trip "o" format.
		/// </summary>
		public void UpdateInstance()
		{
			try
			{
				_web.InvokeScript("blur");
			}
			catch (Exception e)
			{
				MsgProvider.LogMessage("Failed to invoke 'blur' script", LogSeverity.Warning, false, e);
			}
			if(null != _changedInstance)
			{
				foreach (var p in _changedInstance.properties)
				{
					if(p.Key == "_CreatedDate")
						continue;
					if (p.Key == "_ModifiedDate")
					{
						IssueViewModel.Issue.Instance.properties[p.Key] = DateTime.Now.ToString("o");
						continue;
					}
					IssueViewModel.Issue.Instance.properties[p.Key] = p.Value;
				}
			}
			// The grid property name is the issue's GridItemsClass, or else the class of the first
			// grid row. If neither gives a name, the grid data is left untouched.
			var gridItem = IssueViewModel.Issue.GridItemsClass;
			if (string.IsNullOrEmpty(gridItem) && GridInstances.Any())
				gridItem = GridInstances.FirstOrDefault().className;
			if (!string.IsNullOrEmpty(gridItem))
			{
				// An existing ArrayList is updated in place. Anything else under that key is
				// replaced by a new list.
				ArrayList updatedGrid = null;
				if (IssueViewModel.Issue.Instance.properties.ContainsKey(gridItem))
					updatedGrid = IssueViewModel.Issue.Instance.properties[gridItem] as ArrayList;
				if (null == updatedGrid)
					updatedGrid = new ArrayList();
				UpdateFromGrid(updatedGrid, GridInstances);
				IssueViewModel.Issue.Instance.properties[gridItem] = updatedGrid;
			}
		}

		/// <summary>
		/// Each row looks for the dictionary in origGrid whose "id" matches its instanceId,
		/// ignoring case. A row with no match but with properties gets a new dictionary appended,
		/// and a row with neither is skipped. A pair is copied when its key already exists or its
		/// value is non-empty. So a new row {id:"7", note:""} gains only "id", but an existing
		/// "note" would be overwritten with "". Dictionaries in origGrid that have no row are kept.
		/// </summary>
		private void UpdateFromGrid(ArrayList origGrid, List<Instance> rowInstances)
		{
			foreach (var rowInstance in rowInstances)
			{
				Dictionary<string, object> origRow = null;
				foreach (var origGridItem in origGrid)
				{
					if (string.Equals(rowInstance.instanceId, ((Dictionary<string, object>) origGridItem)["id"].ToString(),
						StringComparison.OrdinalIgnoreCase))
					{
						origRow = (Dictionary<string, object>) origGridItem;
						break;
					}
				}
				if (origRow == null && rowInstance.properties.Count > 0)
				{
					origRow = new Dictionary<string, object>();
					origGrid.Add(origRow);
				}
				// This skips a row whose properties are the very dictionary already held in the
				// grid.
				if (origRow == rowInstance.properties)
					continue;
				if (origRow != null)
					foreach (var pair in rowInstance.properties)
						if(origRow.ContainsKey(pair.Key) || (null != pair.Value && !string.IsNullOrEmpty(pair.Value.ToString())))
							origRow[pair.Key] = pair.Value;
			}
		}

		/// <summary>
		/// This finds every panel child whose IsRequired text is "true" and maps its sibling
		/// ElementId to a property. It returns false at the first such property that is missing,
		/// null or has empty text. Controls with no ElementId or no binding are ignored. Save calls
		/// it after UpdateInstance so the merged values are checked.
		/// </summary>
		private bool ValidateRequiredProps()
		{
			var mgr = new XmlNamespaceManager(_formDef.DefinitionXml.NameTable);
			var controls =
				_formDef.DefinitionXml.SelectNodes("/root/Form/Controls/item/Panel/Children/item/*/IsRequired[text()='true']", mgr);
			foreach (var control in controls)
			{
				var node = (control as XmlNode).ParentNode.SelectSingleNode("./ElementId");
				if (null == node)
					continue;
				var elementId = node.InnerText;
				if (_bindingsMap.ElementToProperty.ContainsKey(elementId))
				{
					var prop = _bindingsMap.ElementToProperty[elementId];
					if (!_issueViewModel.Issue.Instance.properties.ContainsKey(prop) || null == _issueViewModel.Issue.Instance.properties[prop] ||
						string.Empty == _issueViewModel.Issue.Instance.properties[prop].ToString())
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The steps run in order: merge, validate, save. A successful save while closing returns
		/// at once without any refresh. A failed save shows a message, still refreshes and returns
		/// false. The refresh re-evaluates every command and the IsNew-based properties, which may
		/// change after a new issue's first save, then updates the audit trail.
		/// </summary>
		public bool Save(bool isClosing)
		{
			UpdateInstance();
			if (!ValidateRequiredProps())
			{
				MsgProvider.MsgBox(LocalizedStrings.IssueFormVm_SaveCmdExecute_Not_all_required_fields_are_filled_out_, LocalizedStrings.IssueFormVm_SaveCmdExecute_Save_Issue,
					MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}
			var saveRes = IssueViewModel.SaveChanges();
			if (!saveRes)
				MsgProvider.MsgBox(LocalizedStrings.IssueFormVm_SaveCmdExecute_Failed_to_save_the_changes, LocalizedStrings.IssueFormVm_SaveCmdExecute_Save_Issue,
					MessageBoxButton.OK, MessageBoxImage.Hand);
			else if (isClosing)
				return true;
			SaveCmd.RaiseCanExecuteChanged();
			RevertCmd.RaiseCanExecuteChanged();
			AddCommentCmd.RaiseCanExecuteChanged();
			AddAttachmentCmd.RaiseCanExecuteChanged();
			CaptureAttachmentCmd.RaiseCanExecuteChanged();
			ReloadAttachmentsCmd.RaiseCanExecuteChanged();
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanEditComments));
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanEditAttachments));
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NotSaved));
			AuditTrailVm.UpdateAuditTrail();
			return saveRes;
		}

		public void SaveCmdExecute(object parameter)
		{
			Save(false);
		}

		/// <summary>
		/// This and the next two properties derive from IsNew, and Save raises change notifications
		/// for them.
		/// </summary>
		public bool CanEditComments
		{
			get
			{
				return !IssueViewModel.IsNew;
			}
		}

		public bool CanEditAttachments
		{
			get
			{
				return !IssueViewModel.IsNew;
			}
		}

		public bool NotSaved
		{
			get
			{
				return IssueViewModel.IsNew;
			}
		}

		public bool ReloadAttachmentsCmdCanExecute(object parameter)
		{
			return IssueViewModel != null && !IssueViewModel.IsNew;
		}

		public void ReloadAttachmentsCmdExecute(object parameter)
		{
			IssueViewModel.ScheduleReloadAttachments();
		}

		public bool SaveCmdCanExecute(object parameter)
		{
			return IssueViewModel != null && IssueViewModel.CanSave;
		}

		/// <summary>
		/// Reloads the issue from the service, drops the pending edits and shows the reloaded values.
		/// </summary>
		public void RevertCmdExecute(object parameter)
		{
			// If Reload fails, the pending edits, grid rows and page stay as they are.
			if (!IssueViewModel.Issue.Reload())
				return;
			_changedInstance = null;
			GridInstances = IssueViewModel.Issue.GetGridItems();
			PropertyEditors.ForEach(pe => pe.DataConext = IssueViewModel);
			ShowFormPage();
		}

		public bool RevertCmdCanExecute(object parameter)
		{
			return IssueViewModel != null && IssueViewModel.HaveEditingChanges && !IssueViewModel.IsNew;
		}

		/// <summary>
		/// Clearing CommentToAdd goes through its setter, which disables the command again.
		/// </summary>
		public void AddCommentCmdExecute(object parameter)
		{
			if (AddCommentCmdCanExecute(parameter))
			{
				IssueViewModel.AddComment(CommentToAdd);
				CommentToAdd = "";
			}
		}

		public bool AddCommentCmdCanExecute(object parameter)
		{
			return !string.IsNullOrEmpty(CommentToAdd) && IssueViewModel != null &&
			       !IssueViewModel.IsNew; 

		}

		public bool AttachmentsSelected { get; set; }
		public bool PropertiesSelected { get; set; }
		public bool CommentsSelected { get; set; }
		public bool AuditTrailSelected { get; set; }

		/// <summary>
		/// Cancelling the file dialog (an empty path) ends the loop. A file whose "*" plus
		/// lowercased extension is not in SupportedImgExt is added byte for byte and ends the loop;
		/// "photo.PNG" is checked as "*.png". An image is loaded into a BitmapImage and passed
		/// through ImageEditor, and a null result adds nothing. In both the load-failure and the
		/// image cases the loop goes on, so the dialog opens again for another file.
		/// </summary>
		public void AddAttachmentCmdExecute(object parameter)
		{
			while(true)
			{
				var filePath = IssueViewModel.IssuesListViewModel.SelectFileProvider.SelectFile(LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_Select_document_to_attach,
					LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_All_Files, new []{"*.*"}.ToList());
				if (string.IsNullOrEmpty(filePath))
					return;
				if (!ImageHelper.SupportedImgExt.ToList().Contains("*" + Path.GetExtension(filePath).ToLower()))
				{
					var bytes = File.ReadAllBytes(filePath);
					var newName = GetAvailableAttachName(Path.GetFileName(filePath));
					if (!string.IsNullOrEmpty(newName))
						IssueViewModel.AddAttachment(newName, string.Empty, bytes);
					else
						MsgProvider.MsgBox(LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_Failed_to_create_the_attachment_, LocalizedStrings.Error,
							MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				else
				{
					var uri = new Uri(filePath);
					BitmapImage bmpImg;
					try
					{
						bmpImg = new BitmapImage();
						bmpImg.BeginInit();
						bmpImg.UriSource = uri;
						bmpImg.EndInit();
					}
					catch (Exception e)
					{
						MsgProvider.LogMessage("", LogSeverity.Warning, false, e);
						MsgProvider.MsgBox(LocalizedStrings.IncorrectImageFormat, LocalizedStrings.IssueViewModel_AddAttachment_Failed_to_create_attachment, MessageBoxButton.OK, MessageBoxImage.Hand);
						continue;
					}
					var bytes = ImageEditor.EditImage(bmpImg);
					if (null != bytes)
					{
						var newName = GetAvailableAttachName(Path.GetFileName(filePath));
						if (!string.IsNullOrEmpty(newName))
							IssueViewModel.AddAttachment(newName, string.Empty, bytes);
						else
							MsgProvider.MsgBox(LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_Failed_to_create_the_attachment_, LocalizedStrings.Error,
										MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				} 
			}
		}

		public bool AddAttachmentCmdCanExecute(object parameter)
		{
			return IssueViewModel != null && !IssueViewModel.IsNew;
		}

		/// <summary>
		/// Returns null for text that is not an integer, so "abc" gives null and "3" gives 3.
		/// </summary>
		public static int? NullableTryParseInt32(string text)
		{
			int value;
			return int.TryParse(text, out value) ? value : (int?)null;
		}

		/// <summary>
		/// Matching attachments are those whose names start with the base name and end with the
		/// extension. With no match the name is returned unchanged. Otherwise the numeric text
		/// after the last '_' of each match is collected, and the result is base_(max+1)ext, or
		/// base_1ext when none is numeric. For "shot.png" with "shot.png" and "shot_2.png" present,
		/// the suffixes "shot" and "2" give [2] and so "shot_3.png". Errors are logged and give
		/// null, which callers report as a failed attachment.
		/// </summary>
		public string GetAvailableAttachName(string attachedFileName)
		{
			string attachExt = Path.GetExtension(attachedFileName);
			string attachName = Path.GetFileNameWithoutExtension(attachedFileName);
			if (null == attachName || null == attachExt)
				return null;
			try
			{
				var attachs = IssueViewModel.Attachments.Where(at => at.Name.StartsWith(attachName) && at.Name.EndsWith(attachExt))
					.Select(at => Path.GetFileNameWithoutExtension(at.Name));
				if (!attachs.Any())
					return attachedFileName;
				var indexes =
					attachs
						.Select(name => name.Split('_').Last())
						.Select(strIdx => NullableTryParseInt32(strIdx))
						.Where(idx => idx != null).ToList();
				int? index;
				if (!indexes.Any())
					index = 1;
				else
				{
					var maxidx = indexes.Max();

					if (null == maxidx)
						index = null;
					else
						index = (int)maxidx + 1;
				}
				return attachName + "_" + index + attachExt;

			}
			catch (Exception e)
			{
				MsgProvider.LogMessage("Failed to generate attachment name", LogSeverity.Warning, false, e);
			}
			return null;
		}

		/// <summary>
		/// The captured image goes through ImageEditor and is named after ImageProvider.ImageName.
		/// A null edit result adds nothing.
		/// </summary>
		public void CaptureAttachmentCmdExecute(object parameter)
		{
			var bytes = ImageEditor.EditImage(ImageProvider.GetImage());
			if (null != bytes)
			{
				var newName = GetAvailableAttachName(ImageProvider.ImageName);
				if (!string.IsNullOrEmpty(newName))
					IssueViewModel.AddAttachment(newName, string.Empty, bytes);
				else
					MsgProvider.MsgBox(LocalizedStrings.IssueFormVm_CaptureAttachmentCmdExecute_Failed_to_create_the_attachment_, LocalizedStrings.Error,
						MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The provider must exist and be able to supply an image, and the issue must already be
		/// saved.
		/// </summary>
		public bool CaptureAttachmentCmdCanExecute(object parameter)
		{
			return ImageProvider != null && ImageProvider.CanProvideImage && IssueViewModel != null && !IssueViewModel.IsNew;
		}


		#endregion

	}
}
