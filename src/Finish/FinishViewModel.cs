namespace BootstrapperUI.Finish
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Input;
    using BootstrapperUI.Common;

    /// <summary>
    /// Defines data context for the finish view.
    /// </summary>
    public class FinishViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached main model.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Reference to our application.
        /// </summary>
        private ElmetecLink4.BootstrapperUI.BootstrapperApp app;

        /// <summary>
        /// Cache for FinalWord.
        /// </summary>
        private string finalWord;

        /// <summary>
        /// Cache for RunFileOptionChecked.
        /// </summary>
        private bool runFileOptionChecked;

        /// <summary>
        /// Cache for RunFileOptionEnabled.
        /// </summary>
        private bool runFileOptionEnabled;

        /// <summary>
        /// Initializes a new instance of the FinishViewModel class.
        /// </summary>
        /// <param name="main">Reference to main model.</param>
        /// <param name="bootstrapperApp">Reference to bootstrapper application.</param>
        public FinishViewModel(MainViewModel main, ElmetecLink4.BootstrapperUI.BootstrapperApp bootstrapperApp)
        {
            this.mainViewModel = main;
            this.app = bootstrapperApp;
            this.mainViewModel.PropertyChanged += this.OnMainViewModelPropertyChanged;
            this.CloseCommand = new RelayCommand(this.CloseCommandAction);
        }

        /// <summary>
        /// Gets the action which is executed when close button is pressed.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Gets or sets the text shown at the end.
        /// </summary>
        public string FinalWord
        {
            get { return this.finalWord; }
            set { this.Set(ref this.finalWord, value); }
        }

        /// <summary>
        /// Gets or sets whether the installed program is started on close.
        /// </summary>
        public bool RunFileOptionChecked
        {
            get { return this.runFileOptionChecked; }
            set { this.Set(ref this.runFileOptionChecked, value); }
        }

        /// <summary>
        /// Gets or sets whether the run option can be used.
        /// </summary>
        public bool RunFileOptionEnabled
        {
            get { return this.runFileOptionEnabled; }
            set { this.Set(ref this.runFileOptionEnabled, value); }
        }

        /// <summary>
        /// Handler for main view model's property changed event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Arguments for property changed evet.</param>
        private void OnMainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "InstallationMode")
            {
                return;
            }

            bool runnable = false;
            switch (this.mainViewModel.InstallationMode)
            {
                case InstallationMode.Install:
                    this.FinalWord = this.mainViewModel.ProductName + " has been installed.";
                    runnable = true;
                    break;

                case InstallationMode.Upgrade:
                    this.FinalWord = this.mainViewModel.ProductName + " has been upgraded.";
                    runnable = true;
                    break;

                case InstallationMode.Uninstall:
                    this.FinalWord = this.mainViewModel.ProductName + " has been removed.";
                    break;

                case InstallationMode.Downgrade:
                    this.FinalWord = "A newer version of " + this.mainViewModel.ProductName + " is already installed.";
                    break;

                case InstallationMode.IncorrectVersion:
                    this.FinalWord = "This version of Windows is not supported.";
                    break;

                case InstallationMode.Cancel:
                    this.FinalWord = "Setup was canceled.";
                    break;
            }

            this.RunFileOptionChecked = runnable;
            this.RunFileOptionEnabled = runnable;
        }

        /// <summary>
        /// Action for close command: starts the installed program when asked, then ends the wizard.
        /// </summary>
        /// <param name="arg">Unused.</param>
        private void CloseCommandAction(object arg)
        {
            if (this.RunFileOptionChecked && this.RunFileOptionEnabled)
            {
                Process.Start(this.app.Engine.FormatString(this.app.Engine.StringVariables["LaunchTarget"]));
            }

            this.app.Dispatcher.InvokeShutdown();
        }
    }
}
