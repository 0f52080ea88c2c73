namespace BootstrapperUI.Common
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Command that runs a delegate, optionally guarded by a predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Action run by Execute.
        /// </summary>
        private readonly Action<object> execute;

        /// <summary>
        /// Predicate for CanExecute; null means always executable.
        /// </summary>
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Initializes a new instance of the RelayCommand class.
        /// </summary>
        /// <param name="execute">Action run by Execute.</param>
        /// <param name="canExecute">Predicate for CanExecute.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Raised when WPF asks the commands to be queried again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Tells whether the command can run now.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>The predicate's answer, or true without one.</returns>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
