using System;
using System.Windows.Input;

namespace IssuesPresentation.Utils
{
	/// <summary>
	/// A command whose observer votes on it, prepares and approves each run, and follows its end.
	/// </summary>
	public class ObservableCommand : ICommand
	{
		private readonly Func<object, bool> _canExecute;
		private readonly Action<object> _execute;
		private readonly ICommandObserver _observer;

		public ObservableCommand(Func<object, bool> canExecute, Action<object> execute, ICommandObserver observer, CommandIds id)
		{
			_canExecute = canExecute;
			_execute = execute;
			_observer = observer;
			Id = id;
		}

		public CommandIds Id { get; private set; }

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			var vote = null == _observer ? null : _observer.CanExecute(this, parameter);
			return vote ?? _canExecute(parameter);
		}

		/// <summary>
		/// The run is dropped when the observer fails to prepare its parameter or does not
		/// approve it; Ended follows only a run that took place.
		/// </summary>
		public void Execute(object parameter)
		{
			if (null != _observer && !(_observer.InitialiseParameter(this, parameter) && _observer.WillStart(this, parameter)))
				return;
			_execute(parameter);
			if (null != _observer)
				_observer.Ended(this, parameter);
		}

		public void RaiseCanExecuteChanged()
		{
			var handler = CanExecuteChanged;
			if (null != handler)
				handler(this, EventArgs.Empty);
		}
	}
}
