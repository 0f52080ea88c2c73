namespace BootstrapperUI.Uninstall
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using BootstrapperUI.MetroMessageBox;
    using BootstrapperUI.Progress;
    using BootstrapperUI.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Defines data context for the uninstallation view.
    /// </summary>
    public class UninstallViewModel : ViewModelBase
    {
        /// <summary>
        /// Cache for RemoveConfigurationFiles property.
        /// </summary>
        private bool removeConfigurationFiles;

        private readonly string configFilesPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                "CLink4");

        /// <summary>
        /// Cached main model.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Reference to our application.
        /// </summary>
        private ElmetecLink4.BootstrapperUI.BootstrapperApp app;

        public UninstallViewModel(MainViewModel main, ElmetecLink4.BootstrapperUI.BootstrapperApp bootstrapperApp)
        {
            this.mainViewModel = main;
            this.mainViewModel.PropertyChanged += this.OnMainViewModelPropertyChanged;

            this.app = bootstrapperApp;
            this.app.PlanComplete += this.OnPlanComplete;
            this.app.ApplyComplete += this.OnApplyComplete;
            this.UninstallCommand = new RelayCommand(this.UninstallCommandAction, x => this.mainViewModel.InstallationState == InstallationState.Present);
            this.CancelCommand = new RelayCommand(this.CancelCommandAction);
        }

        /// <summary>
        /// Gets an action to be executed when uninstall button is pressed.
        /// </summary>
        public ICommand UninstallCommand { get; private set; }

        /// <summary>
        /// Gets an action to be executed when cancel button is pressed.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets or sets wheter configurations files have to be removed or not.
        /// </summary>
        public bool RemoveConfigurationFiles
        {
            get
            {
                return this.removeConfigurationFiles;
            }

            set
            {
                this.Set(ref this.removeConfigurationFiles, value, "RemoveConfigurationFiles");
            }
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            if (!this.mainViewModel.IsCanceled && e.Status == 0 && RemoveConfigurationFiles)
            {
                try 
                {
                    Directory.Delete(configFilesPath, recursive: true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// PlanComplete event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">PlanComplete event argument.</param>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (this.mainViewModel.InstallationMode != InstallationMode.Uninstall)
            {
                return;
            }

            if (this.mainViewModel.IsCanceled)
            {
                app.Dispatcher.InvokeShutdown();
                return;
            }

            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.mainViewModel.CurrentView = new ProgressView(this.mainViewModel.ProgressViewModel);
            }));
            this.mainViewModel.ApplyAction();
        }

        /// <summary>
        /// UninstallCommandAction action handler.
        /// </summary>
        /// <param name="arg">Unused.</param>
        private void UninstallCommandAction(object arg)
        {
            this.mainViewModel.InstallationMode = InstallationMode.Uninstall;
            this.mainViewModel.PlanAction(LaunchAction.Uninstall);
        }

        /// <summary>
        /// Action for cancel command.
        /// </summary>
        /// <param name="arg">Unused.</param>
        private void CancelCommandAction(object arg)
        {
            this.mainViewModel.IsCanceled = MetroMessageBoxExt.Show("Are you sure you want to cancel?", 
                "Cancel", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Handler for main view model's property changed event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Arguments for property changed evet.</param>
        private void OnMainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstallationState")
            {
                this.RaisePropertyChanged("UninstallCommand");
            }
        }
    }
}
