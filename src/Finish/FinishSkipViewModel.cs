namespace BootstrapperUI.Finish
{
    using System.Windows.Input;
    using BootstrapperUI.Common;

    /// <summary>
    /// Defines data context for the view shown when a previous CLink blocks the install.
    /// </summary>
    public class FinishSkipViewModel : ViewModelBase
    {
        /// <summary>
        /// Reference to our application.
        /// </summary>
        private ElmetecLink4.BootstrapperUI.BootstrapperApp app;

        /// <summary>
        /// Initializes a new instance of the FinishSkipViewModel class.
        /// </summary>
        /// <param name="main">Reference to main model.</param>
        /// <param name="bootstrapperApp">Reference to bootstrapper application.</param>
        public FinishSkipViewModel(MainViewModel main, ElmetecLink4.BootstrapperUI.BootstrapperApp bootstrapperApp)
        {
            this.app = bootstrapperApp;
            this.CloseCommand = new RelayCommand(x => this.app.Dispatcher.InvokeShutdown());
        }

        /// <summary>
        /// Gets the action which ends the wizard.
        /// </summary>
        public ICommand CloseCommand { get; private set; }
    }
}
