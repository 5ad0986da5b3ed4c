using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace IssuesPresentation
{
	/// <summary>
	/// Fills the audit trail grid: a row for each change of each record of the issue.
	/// </summary>
	public class AuditTrailVm
	{
		private IssueViewModel _issueViewModel;
		private DataGrid _grid;
		private Dictionary<string, string> _propNames;

		/// <summary>
		/// propNames gives the label of each property; while it is null, properties show their names.
		/// </summary>
		public void Init(IssueViewModel issueViewModel, DataGrid grid, Dictionary<string, string> propNames)
		{
			_issueViewModel = issueViewModel;
			_grid = grid;
			_propNames = propNames;
			UpdateAuditTrail();
		}

		public void UpdateAuditTrail()
		{
			if (null == _grid || null == _issueViewModel || _issueViewModel.IsNew)
				return;
			_grid.ItemsSource = _issueViewModel.Issue.AuditRecords
				.SelectMany(r => r.Changes.Select(c => new
				{
					Date = r.RecordDate,
					By = r.RecordBy,
					r.Action,
					Property = null != _propNames && _propNames.ContainsKey(c.Property) ? _propNames[c.Property] : c.Property,
					c.OldValue,
					c.NewValue
				}))
				.ToList();
		}
	}
}
