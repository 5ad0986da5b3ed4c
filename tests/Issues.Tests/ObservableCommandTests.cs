/*
 * Checks the hooks ObservableCommand calls on its observer: on each Execute it prepares the
 * parameter, then asks for approval, then runs the action, then reports the end. The observer's
 * own vote can override the command's CanExecute. A recording observer lists every call in order,
 * so each test compares one list.
 */
using System.Collections.Generic;
using IssuesPresentation.Utils;
using Xunit;

namespace Issues.Tests
{
    public class ObservableCommandTests
    {
        /// <summary>
        /// Its return values can be changed between calls through public fields, and every hook
        /// call is appended to Calls.
        /// </summary>
        private class Observer : ICommandObserver
        {
            /// <summary>
            /// Null means no vote, which leaves the decision to the command's own predicate.
            /// </summary>
            public bool? Vote;
            public bool Prepares = true, Approves = true;
            public readonly List<string> Calls = new List<string>();

            public bool? CanExecute(ObservableCommand command, object parameter) { Calls.Add("vote"); return Vote; }
            public bool InitialiseParameter(ObservableCommand command, object parameter) { Calls.Add("prepare " + parameter); return Prepares; }
            public bool WillStart(ObservableCommand command, object parameter) { Calls.Add("approve " + command.Id); return Approves; }
            public void Ended(ObservableCommand command, object parameter) { Calls.Add("ended " + command.Id); }
        }

        [Fact]
        public void ObserverPreparesAndApprovesEachRunAndFollowsItsEnd()
        {
            var observer = new Observer();
            var command = new ObservableCommand(p => true, p => observer.Calls.Add("run " + p), observer, CommandIds.AddComment);

            command.Execute("x");
            observer.Approves = false;
            command.Execute("y");
            observer.Approves = true;
            observer.Prepares = false;
            command.Execute("z");

            // For "y" nothing runs after the refused approval, and for "z" nothing runs after the
            // failed preparation; "ended" follows only a run that took place.
            Assert.Equal(new[] { "prepare x", "approve AddComment", "run x", "ended AddComment", "prepare y", "approve AddComment", "prepare z" }, observer.Calls);
        }

        [Fact]
        public void ObserversVoteDecidesAndNoVoteLeavesItToTheCommand()
        {
            var observer = new Observer();
            var allowed = false;
            var command = new ObservableCommand(p => allowed, p => { }, observer, CommandIds.Save);

            // No vote here, so the predicate decides: false now, and true after allowed is set.
            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            observer.Vote = false;
            // A false vote wins over a predicate that allows the command.
            Assert.False(command.CanExecute(null));
            allowed = false;
            observer.Vote = true;
            // A true vote wins over a predicate that refuses it.
            Assert.True(command.CanExecute(null));
        }
    }
}
