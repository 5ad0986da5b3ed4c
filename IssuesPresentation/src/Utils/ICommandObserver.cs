/*
 * Declares callbacks an observer implements, each given the ObservableCommand and its parameter.
 */
namespace IssuesPresentation.Utils
{
    public interface ICommandObserver
    {
        /// <summary>
        /// The nullable bool allows null as a third answer besides true and false.
        /// </summary>
        bool? CanExecute(ObservableCommand command, object parameter);
        bool InitialiseParameter(ObservableCommand command, object parameter);
        bool WillStart(ObservableCommand command, object parameter);
        void Ended(ObservableCommand command, object parameter);
    }
}
