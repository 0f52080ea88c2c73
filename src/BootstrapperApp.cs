/*
 * The class that Burn loads: Run creates the model and the main view model, shows the window unless
 * the run is silent, starts detection and runs the UI thread's dispatcher until the wizard shuts it
 * down, then hands the apply's result to Burn.
 */
using System.Windows.Interop;
using System.Windows.Threading;
using BootstrapperUI;
using BootstrapperUI.Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(ElmetecLink4.BootstrapperUI.BootstrapperApp))]

namespace ElmetecLink4.BootstrapperUI
{
    /// <summary>
    /// The managed bootstrapper application that Burn starts.
    /// </summary>
    public class BootstrapperApp : BootstrapperApplication
    {
        /// <summary>
        /// Gets the dispatcher of the UI thread.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Runs the wizard on Burn's UI thread.
        /// </summary>
        protected override void Run()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;
            BootstrapperModel model = new BootstrapperModel(this);
            MainViewModel viewModel = new MainViewModel(model, this);
            viewModel.IsInSilentMode = this.Command.Display == Display.None || this.Command.Display == Display.Embedded;
            viewModel.IsInSimpleMode = this.Command.Display != Display.Full;
            if (viewModel.IsInSilentMode)
            {
                this.DetectComplete += (sender, e) => this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new System.Action(() => this.RunCommandLineAction(viewModel)));
            }
            else
            {
                this.ShowMainView(viewModel);
            }

            this.Engine.Detect();
            Dispatcher.Run();
            this.Engine.Quit(model.Result);
        }

        /// <summary>
        /// Creates the WPF application and the main window, and shows it.
        /// </summary>
        /// <param name="viewModel">The main view model.</param>
        private void ShowMainView(MainViewModel viewModel)
        {
            new System.Windows.Application();
            MainView view = new MainView(viewModel);
            viewModel.Hwnd = new WindowInteropHelper(view).EnsureHandle();
            view.Show();
        }

        /// <summary>
        /// In silent mode, runs the command line's action on the UI thread once detection has chosen its path.
        /// </summary>
        /// <param name="viewModel">The main view model.</param>
        private void RunCommandLineAction(MainViewModel viewModel)
        {
            if (this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (this.Command.Action == LaunchAction.Install && viewModel.InstallationState == InstallationState.NotPresent)
            {
                if (!viewModel.HasBundlesToUpdate)
                {
                    viewModel.InstallViewModel.InstallCommand.Execute(null);
                }
            }
            else if (this.Command.Action == LaunchAction.Uninstall && viewModel.InstallationState == InstallationState.Present)
            {
                viewModel.UninstallViewModel.UninstallCommand.Execute(null);
            }
            else
            {
                viewModel.FinishViewModel.CloseCommand.Execute(null);
            }
        }
    }
}
