/*
 * Checks the edit state and notifications of IssueViewModel, and how a labeled control reads its
 * bound value once it is given a view model. Each view model wraps a fresh TestData issue inside a
 * list view model for a project named "repo", so tests do not share state.
 */
using System.Collections.Generic;
using IssuesPresentation;
using IssuesPresentation.Controls;
using IssuesPresentation.Utils;
using IssuesProvider.IrsModel;
using Xunit;

namespace Issues.Tests
{
    public class IssueViewModelTests
    {
        private static IssueViewModel NewViewModel()
        {
            var project = new IrsProject("repo");
            return new IssueViewModel(TestData.NewIssue(), new IssuesListViewModel(project));
        }

        [Fact]
        public void EditsAllowSavingUntilARevertEnds()
        {
            var viewModel = NewViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Setting HaveEditingChanges must also raise a change notification for CanSave, so
            // that bound save buttons update.
            viewModel.HaveEditingChanges = true;
            Assert.True(viewModel.CanSave);
            Assert.Contains("CanSave", changed);

            changed.Clear();
            // A Reload command ending, with a null parameter, clears the editing state and raises
            // CanSave again.
            viewModel.Ended(new ObservableCommand(p => true, p => { }, viewModel, CommandIds.Reload), null);
            Assert.False(viewModel.CanSave);
            Assert.Contains("CanSave", changed);
        }

        [Fact]
        public void IssueIsNewUntilTheServiceGivesItAnId()
        {
            var viewModel = NewViewModel();
            Assert.True(viewModel.IsNew);
            Assert.Empty(viewModel.Comments);

            // IsNew follows the instance id as it is now, not as it was when the view model was
            // built.
            viewModel.Issue.Instance.instanceId = "12";
            Assert.False(viewModel.IsNew);
        }

        [Fact]
        public void ControlShowsItsPropertyInTheIssueItIsGiven()
        {
            // The control is bound to _Subject, which TestData fills with "Crack".
            var control = new LabeledControlVM("e1") { ValueBinding = "_Subject" };
            var changed = new List<string>();
            control.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Null(control.Value);
            control.DataConext = NewViewModel();

            Assert.Equal("Crack", control.Value);
            // Assigning DataConext raises exactly one notification, for Value.
            Assert.Equal(new[] { "Value" }, changed);
            // With no ValueBinding set, the value stays null even after a view model is given.
            Assert.Null(new LabeledControlVM("e9") { DataConext = NewViewModel() }.Value);
        }
    }
}
