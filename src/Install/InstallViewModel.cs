namespace BootstrapperUI.Install
{
    using System;
    using System.Windows.Input;
    using BootstrapperUI.MetroMessageBox;
    using BootstrapperUI.Progress;
    using BootstrapperUI.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Defines data context for the install view.
    /// </summary>
    public class InstallViewModel : ViewModelBase
    {
        /// <summary>
        /// Reference to our application.
        /// </summary>
        private ElmetecLink4.BootstrapperUI.BootstrapperApp app;

        /// <summary>
        /// Cached main model.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Initializes a new instance of the InstallViewModel class.
        /// </summary>
        /// <param name="main">Main view model.</param>
        /// <param name="bootstrapperApplication">Boostrapper application.</param>
        public InstallViewModel(MainViewModel main, ElmetecLink4.BootstrapperUI.BootstrapperApp bootstrapperApplication)
        {
            this.mainViewModel = main;
            this.app = bootstrapperApplication;

            this.app.PlanComplete += this.OnPlanComplete;

            this.InstallCommand = new RelayCommand(this.InstallCommandAction);
            this.CancelCommand = new RelayCommand(this.CancelCommandAction);
        }

        /// <summary>
        /// Gets an action which is executed when install button is pushed.
        /// </summary>
        public ICommand InstallCommand { get; private set; }

        /// <summary>
        /// Gets an action which is executed when cancel button is pushed.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// InstallCommand action handler.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void InstallCommandAction(object obj)
        {
            this.mainViewModel.InstallationMode = InstallationMode.Install;
            this.mainViewModel.PlanAction(LaunchAction.Install);
        }

        /// <summary>
        /// Action for cancel command.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void CancelCommandAction(object obj)
        {
            this.mainViewModel.IsCanceled = MetroMessageBoxExt.Show("Are you sure you want to cancel?",
                "Cancel", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes;
        }

        /// <summary>
        /// PlanComplete event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">PlanComplete event argument.</param>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (this.mainViewModel.InstallationMode != InstallationMode.Install)
            {
                return;
            }

            if (this.mainViewModel.IsCanceled)
            {
                this.app.Dispatcher.InvokeShutdown();
                return;
            }

            this.app.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.mainViewModel.CurrentView = new ProgressView(this.mainViewModel.ProgressViewModel);
            }));
            this.mainViewModel.ApplyAction();
        }
    }
}
