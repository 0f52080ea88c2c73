namespace BootstrapperUI.Progress
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using BootstrapperUI.Finish;
    using BootstrapperUI.MetroMessageBox;
    using BootstrapperUI.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Defines data context for installation's progress.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached model.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Reference to our application.
        /// </summary>
        private ElmetecLink4.BootstrapperUI.BootstrapperApp app;

        /// <summary>
        /// Cache for CurrentInstallationMode.
        /// </summary>
        private string currentInstallationMode;

        /// <summary>
        /// Cache for Progress.
        /// </summary>
        private int progress;

        /// <summary>
        /// Cache for PackageName.
        /// </summary>
        private string packageName;

        /// <summary>
        /// Cache for PackageMessage.
        /// </summary>
        private string packageMessage;

        /// <summary>
        /// Cache for PackageProgress.
        /// </summary>
        private int packageProgress;

        /// <summary>
        /// Cache for ExecuteProgress.
        /// </summary>
        private int executeProgress;

        /// <summary>
        /// Cache for CacheProgress.
        /// </summary>
        private int cacheProgress;

        /// <summary>
        /// Initializes a new instance of the ProgressViewModel class.
        /// </summary>
        /// <param name="main">Reference to main model.</param>
        /// <param name="bootstrapperApp">Reference to bootstrapper application.</param>
        public ProgressViewModel(MainViewModel main, ElmetecLink4.BootstrapperUI.BootstrapperApp bootstrapperApp)
        {
            this.mainViewModel = main;
            this.app = bootstrapperApp;

            this.UpdateCurrentInstallationMode();

            this.mainViewModel.PropertyChanged += this.OnMainViewModelPropertyChanged;
            this.CancelCommand = new RelayCommand(this.CancelCommandAction);

            this.app.ApplyBegin += this.OnApplyBegin;
            this.app.ApplyComplete += this.OnApplyComplete;
            this.app.CacheAcquireProgress += this.OnCacheAcquireProgress;
            this.app.CacheComplete += this.OnCacheComplete;
            this.app.ExecutePackageBegin += this.OnExecutePackageBegin;
            this.app.ExecuteMsiMessage += this.OnExecuteMsiMessage;
            this.app.ExecuteProgress += this.OnExecuteProgress;
            this.app.ExecutePackageComplete += this.OnExecutePackageComplete;
            this.app.Progress += this.OnProgress;
        }

        /// <summary>
        /// Gets the action which must be executed when cancel button is pressed.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets or sets info of current installation mode.
        /// </summary>
        public string CurrentInstallationMode
        {
            get
            {
                return this.currentInstallationMode;
            }

            set
            {
                this.Set(ref this.currentInstallationMode, value, "CurrentInstallationMode");
            }
        }

        /// <summary>
        /// Gets or sets general progress of the installation.
        /// </summary>
        public int Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                this.Set(ref this.progress, value, "Progress");
            }
        }

        /// <summary>
        /// Gets or sets current package name.
        /// </summary>
        public string PackageName
        {
            get
            {
                return this.packageName;
            }

            set
            {
                this.Set(ref this.packageName, value, "PackageName");
            }
        }

        /// <summary>
        /// Gets or sets current package message.
        /// </summary>
        public string PackageMessage
        {
            get
            {
                return this.packageMessage;
            }

            set
            {
                this.Set(ref this.packageMessage, value, "PackageMessage");
            }
        }

        /// <summary>
        /// Gets or sets current package progress.
        /// </summary>
        public int PackageProgress
        {
            get { return this.packageProgress; }
            set { this.Set(ref this.packageProgress, value, "PackageProgress"); }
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
            if (e.PropertyName == "InstallationMode")
            {
                this.UpdateCurrentInstallationMode();
            }
        }

        /// <summary>
        /// Updates CurrentInstallationMode's value.
        /// </summary>
        private void UpdateCurrentInstallationMode()
        {
            switch (this.mainViewModel.InstallationMode)
            {
                case InstallationMode.Install:
                    this.CurrentInstallationMode = "Installing";
                    break;

                case InstallationMode.Upgrade:
                    this.CurrentInstallationMode = "Upgrading";
                    break;

                case InstallationMode.Uninstall:
                    this.CurrentInstallationMode = "Uninstalling";
                    break;

                case InstallationMode.Repair:
                    this.CurrentInstallationMode = "Repairing";
                    break;

                case InstallationMode.Cancel:
                    this.CurrentInstallationMode = "Canceling";
                    break;

                default:
                    this.CurrentInstallationMode = "Unknown Mode";
                    break;
            }
        }

        /// <summary>
        /// ApplyBegin handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Apply Progress event argiument.</param>
        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            this.mainViewModel.InstallationState = InstallationState.Applying;
        }

        /// <summary>
        /// ApplyComplete handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Apply Complete event argiument.</param>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.mainViewModel.Model.Result = e.Status;
            this.app.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.mainViewModel.IsInSimpleMode)
                {
                    this.mainViewModel.FinishViewModel.CloseCommand.Execute(null);
                    return;
                }

                FinishViewModel viewModel = this.mainViewModel.FinishViewModel;

                if (e.Status != 0)
                {
                    viewModel.FinalWord = string.Format("Installation failed. Error code 0x{0:X}.", e.Status);
                    viewModel.RunFileOptionChecked = false;
                    viewModel.RunFileOptionEnabled = false;
                }

                this.mainViewModel.CurrentView = new FinishView(viewModel);
            }));
        }

        /// <summary>
        /// ExecutePackageBegin handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Execute Package Begin event argiument.</param>
        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            foreach (PackageInfo package in this.mainViewModel.Model.BundleInfo.Packages)
            {
                if (package.Id == e.PackageId)
                {
                    this.PackageName = package.DisplayName;
                    break;
                }
            }

            if (this.mainViewModel.IsCanceled)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// ExecuteProgress handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Execute Progress event argiument.</param>
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            this.executeProgress = e.OverallPercentage;
            this.Progress = (this.cacheProgress + this.executeProgress) / 2;
            this.PackageProgress = e.ProgressPercentage;
            e.Result = this.mainViewModel.IsCanceled ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// Progress handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Progress event argiument.</param>
        private void OnProgress(object sender, ProgressEventArgs e)
        {
            e.Result = this.mainViewModel.IsCanceled ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// ExecutePackageComplete handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Execute Package Complete event argiument.</param>
        private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            if (this.mainViewModel.IsCanceled)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// ExecuteMsiMessage handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Execute Msi Message event argiument.</param>
        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            switch (e.MessageType)
            {
                case InstallMessage.ActionStart:
                    string[] parsedMessage = e.Message.Split(new char[] { ':' });
                    string[] actionParts = parsedMessage.Length > 3 ? parsedMessage[3].Split(new char[] { '.' }) : new string[0];
                    if (actionParts.Length > 1 && !string.IsNullOrWhiteSpace(actionParts[1]))
                    {
                        this.PackageMessage = actionParts[1];
                    }

                    break;
            }

            e.Result = this.mainViewModel.IsCanceled ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// CacheAcquireProgress handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Cache Acquire Progress event argiument.</param>
        private void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            this.cacheProgress = e.OverallPercentage;
            this.Progress = (this.cacheProgress + this.executeProgress) / 2;
            e.Result = this.mainViewModel.IsCanceled ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// CacheComplete handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Cache Complete event argiument.</param>
        private void OnCacheComplete(object sender, CacheCompleteEventArgs e)
        {
            this.cacheProgress = 100;
            this.Progress = (this.cacheProgress + this.executeProgress) / 2;
        }
    }
}
