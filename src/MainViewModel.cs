/*
 * Drives the setup wizard from WiX Burn engine events. The constructor subscribes to detect, plan,
 * apply, files-in-use and error events. DetectBegin and DetectRelatedBundle record the installed
 * state and the related bundles. DetectComplete runs registry version checks and otherwise calls
 * ActualizeState, which picks a screen and posts its creation to app.Dispatcher. PlanAction and
 * ApplyAction forward to the engine, and PlanRelatedBundle marks every recorded related bundle for
 * removal. The overlay counter is shared with MetroMessageBoxExt, which raises it around each
 * modal box; cancelling either shuts the dispatcher down or, while applying, only switches
 * InstallationMode to Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using BootstrapperUI.Common;
using BootstrapperUI.Install;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using BootstrapperUI.MetroMessageBox;
using ElmetecLink4.BootstrapperUI;
using System.Windows;
using System.Windows.Controls;
using BootstrapperUI.Upgrade;
using BootstrapperUI.Uninstall;
using System.Windows.Threading;
using BootstrapperUI.Progress;
using BootstrapperUI.Finish;

namespace BootstrapperUI
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// ActualizeState compares errorCode against this value; any other recorded code forces the
        /// ConditionFailed screen.
        /// </summary>
        private const int ERROR_CODE_SUCCESS = 0;

        private readonly Logger logger;
        private object currentView;
        private InstallationState installationState;
        private InstallationMode installationMode;
        private BootstrapperApp app;
        private bool isCanceled;
        /// <summary>
        /// Number of modal boxes currently open; the overlay stays visible while this is above
        /// zero.
        /// </summary>
        private int overlayDependencies;
        /// <summary>
        /// Product codes recorded during related-bundle detection; they decide between the install
        /// and upgrade screens and are the bundles planned as Absent.
        /// </summary>
        private List<string> bundlesToUpgrade;
        /// <summary>
        /// Written only by ExecuteError outside silent mode and read by ActualizeState, together
        /// with errorMessage.
        /// </summary>
        private int errorCode;
        private string errorMessage;
        
        public MainViewModel(BootstrapperModel model, BootstrapperApp bootstrapperApplication)
        {

            this.logger = new Logger(bootstrapperApplication);

            this.app = bootstrapperApplication;
            this.Model = model;
            this.bundlesToUpgrade = new List<string>();
            // Assigned through the properties, which log the value only when Set reports a change.
            this.InstallationState = InstallationState.Initializing;
            this.InstallationMode = InstallationMode.Undefined;

            // Each child view model is created once and reused; later code wraps these same
            // instances in new views each time a screen is shown.
            this.InstallViewModel = new InstallViewModel(this, app);
            this.UpgradeViewModel = new UpgradeViewModel( this, app);
            this.UninstallViewModel = new UninstallViewModel(this, app);
            this.ProgressViewModel = new ProgressViewModel(this, app);
            this.FinishViewModel = new FinishViewModel(this, app);
            this.FinishSkipViewModel = new FinishSkipViewModel(this, app);

            CloseCommand = new RelayCommand(CloseCommandAction);

            // Handlers never set CurrentView directly; screen changes are posted through
            // app.Dispatcher.BeginInvoke.
            app.DetectBegin += DetectBegin;
            app.DetectComplete += DetectComplete;
            app.DetectRelatedBundle += DetectRelatedBundle;
            app.PlanRelatedBundle += PlanRelatedBundle;
            app.ExecuteFilesInUse += ExecuteFilesInUse;
            app.Error += ExecuteError;
            app.ApplyBegin += OnApplyBegin;
        }

        #region Properties

        public ProgressViewModel ProgressViewModel { get; private set; }

        public InstallViewModel InstallViewModel { get; private set; }

        public UpgradeViewModel UpgradeViewModel{ get; private set; }

        public UninstallViewModel UninstallViewModel { get; private set; }

        public FinishViewModel FinishViewModel { get; private set; }

        public FinishSkipViewModel FinishSkipViewModel { get; private set; }
        
        public BootstrapperModel Model { get; private set; }

        /// <summary>
        /// Passed to Engine.Apply as the parent window handle, so it must be set before
        /// ApplyAction.
        /// </summary>
        public IntPtr Hwnd { get; set; }
        
        public object CurrentView
        {
            get { return this.currentView; }

            set
            {
                this.Set(ref this.currentView, value);
            }
        }

        public InstallationState InstallationState
        {
            get { return this.installationState; }
            set
            {
                // A repeated assignment of the same state is not logged again.
                if (this.Set(ref this.installationState, value))
                {
                    logger.Log("InstallationState = " + value.ToString());
                }
            }
        }
        
        public InstallationMode InstallationMode
        {
            get { return this.installationMode; }
            set
            {
                if (Set(ref this.installationMode, value))
                {
                    logger.Log("InstallationMode = " + value.ToString());
                }
            }
        }

        public bool HasBundlesToUpdate
        {
            get
            {
                // Becomes true once DetectRelatedBundle has recorded at least one bundle.
                return this.bundlesToUpgrade.Count > 0;
            }
        }

        public bool IsOverlayVisible 
        {
            get
            {
                // With two nested message boxes the counter is 2, and the overlay stays until both
                // have closed.
                return overlayDependencies > 0;
            }
        }

        public string ProductName
        {
            get
            {
                return Model.ProductName;
            }
        }

        /// <summary>
        /// The action is stored on Model before planning starts; plan callbacks such as
        /// PlanRelatedBundle run after this request.
        /// </summary>
        internal void PlanAction(LaunchAction action)
        {
            Model.PlannedAction = action;
            logger.Log("PlanAction = " + action.ToString());
            app.Engine.Plan(action);
        }
        
        public bool IsCanceled
        {
            get { return this.isCanceled; }
            set
            {
                // Reacts only to a change to true; setting false, or true again, has no effect
                // beyond storing the value.
                if (Set(ref this.isCanceled, value) && IsCanceled)
                {
                    this.InstallationMode = InstallationMode.Cancel;
                    // While applying, the dispatcher keeps running and only InstallationMode
                    // records the cancel.
                    if (this.InstallationState != InstallationState.Applying)
                    {
                        // Shutdown is posted rather than invoked, so the current handler, such as
                        // a button click, returns first.
                        app.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                logger.Log("Shutdown");
                                app.Dispatcher.InvokeShutdown();
                            }));
                    }
                }
            }
        }

        public bool IsInSilentMode { get; set; }
        public bool IsInSimpleMode { get; set; }

        public ICommand CloseCommand { get; private set; }
        
        #endregion

        #region Methods

        public void ApplyAction()
        {
            logger.Log("ApplyAction");
            // Burn applies the plan produced by the last PlanAction call.
            app.Engine.Apply(this.Hwnd);
        }

        public void ShowOverlay()
        {
            // Every ShowOverlay needs one matching HideOverlay; MetroMessageBoxExt pairs them in
            // try/finally.
            overlayDependencies++;
            RaisePropertyChanged("IsOverlayVisible");
        }

        public void HideOverlay()
        {
            overlayDependencies--;
            RaisePropertyChanged("IsOverlayVisible");
        }

        public bool RequestCancel(bool showMessage = true)
        {
            // On the finish screen, cancelling quits straight away without asking.
            UserControl userControl = CurrentView as UserControl;
            if (userControl != null)
            { 
                if (userControl.DataContext == FinishViewModel)
                {
                    logger.Log("Shutdown");
                    this.app.Dispatcher.InvokeShutdown();
                    return true;
                }
            }

            // With showMessage false the cancel is unconditional; otherwise only Yes confirms, and
            // No, or None when no box could be shown, leaves IsCanceled false.
            IsCanceled = !showMessage || MetroMessageBoxExt.Show("Are you sure you want to cancel?", "Cancel", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes;
            if (IsCanceled)
            {
                logger.Log("Canceled!");
            }
            return IsCanceled;
        }

        #endregion

        #region Command Handlers

        private void CloseCommandAction(object arg)
        {
            // Yes takes the same cancel path as RequestCancel; No assigns false, which the setter
            // only stores.
            var result = MetroMessageBoxExt.Show("Are you sure you want to quit?", "Close", System.Windows.MessageBoxButton.YesNo);
            if (result == System.Windows.MessageBoxResult.Yes)
            {
                IsCanceled = true;
            }
            else
            {
                IsCanceled = false;
            }
        }

        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // Burn raises DetectBegin before related bundles are detected, so a later Newer from
            // DetectRelatedBundle overrides this value.
            this.InstallationState = (e.Installed) ? InstallationState.Present : InstallationState.NotPresent;
            // Stays Unknown until PlanAction records an action.
            this.Model.PlannedAction = LaunchAction.Unknown;
        }

        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {

            // The checks run in order: incorrect version, then previous version, then
            // ActualizeState. In silent mode the finish close command runs directly instead of
            // showing a view.
            if (!RegistryUtil.CheckVersion(logger))
            {
                logger.Log("Incorrect version");
                this.InstallationMode = InstallationMode.IncorrectVersion;
                if (IsInSilentMode)
                {
                    FinishViewModel.CloseCommand.Execute(null);
                }
                else
                {
                    this.app.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.CurrentView = new FinishView(FinishViewModel);
                        }));
                }
                return;
            }
            // A previous version blocks the install only while this bundle itself is not Present;
            // an installed bundle falls through to the uninstall screen.
            if (RegistryUtil.PreviousVersionInstalled(logger) && this.InstallationState != InstallationState.Present)
            {
                logger.Log("Previous version is installed");
                if (IsInSilentMode)
                {
                    FinishSkipViewModel.CloseCommand.Execute(null);
                }
                else
                {
                    this.app.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.CurrentView = new FinishSkipView(FinishSkipViewModel);
                        }));
                }
                return;
            }

            ActualizeState();

        }

        /// <summary>
        /// Called from DetectComplete and again from ExecuteError. Conditions are evaluated in
        /// order and the first failing one supplies the message, but a recorded error code
        /// overrides it. Exactly one screen action is chosen and then posted to the dispatcher.
        /// </summary>
        public void ActualizeState()
        {
            Action action = null;
            // This local shadows the errorMessage field. In the final else branch it is always
            // still "Unknown Error", because both kinds of failure switch the state to
            // ConditionFailed.
            string errorMessage = "Unknown Error";
            foreach (var condition in Model.BundleInfo.Conditions)
            {
                if (!app.Engine.EvaluateCondition(condition.Condition))
                {
                    this.InstallationState = InstallationState.ConditionFailed;
                    errorMessage = condition.Message;
                    break;
                }
            }

            if (this.errorCode != ERROR_CODE_SUCCESS)
            {
                this.InstallationState = InstallationState.ConditionFailed;
                errorMessage = this.errorMessage;
            }

            // With no related bundles this shows the install screen. With related bundles it shows
            // the upgrade screen, or in simple mode starts the upgrade without showing it.
            if (this.InstallationState == InstallationState.NotPresent)
            {
                if (bundlesToUpgrade.Count == 0)
                {
                    logger.Log("InstallationState.NotPresent. CLink will be installed");
                    action = new Action(() =>
                    {
                        this.CurrentView = new InstallView(InstallViewModel);
                    });
                }
                else
                {
                    if (IsInSimpleMode)
                    {
                        logger.Log("InstallationState.NotPresent. CLink will be upgraded!(Simple mode). Bundles to upgrade = " + bundlesToUpgrade.Count);
                        action = new Action(() =>
                        {
                            UpgradeViewModel.UpgradeCommand.Execute(null);
                        });
                    }
                    else
                    {
                        logger.Log("InstallationState.NotPresent. CLink will be upgraded! Bundles to upgrade = " + bundlesToUpgrade.Count);
                        action = new Action(() =>
                        {
                            this.CurrentView = new UpgradeView(UpgradeViewModel);
                        });
                    }
                }
            }
            else if (this.InstallationState == InstallationState.Newer)
            {
                // An installed newer bundle ends on the finish screen in Downgrade mode.
                this.InstallationMode = InstallationMode.Downgrade;
                logger.Log("InstallationState.Newer. Newer CLink is installed");
                action = new Action(() =>
                {
                    this.CurrentView = new FinishView(FinishViewModel);
                });
            }
            else if (this.InstallationState == InstallationState.Present)
            {
                logger.Log("InstallationState.Present");
                action = new Action(() =>
                {
                    this.CurrentView = new UninstallView(UninstallViewModel);
                });
            }
            else if (this.InstallationState == InstallationState.ConditionFailed)
            {
                logger.Log("InstallationState.ConditionFailed: " + errorMessage);
                // The failure message becomes the finish text, and the run-file option is
                // unchecked and disabled.
                FinishViewModel.FinalWord = errorMessage;
                FinishViewModel.RunFileOptionChecked = false;
                FinishViewModel.RunFileOptionEnabled = false;
                action = new Action(() =>
                {
                    this.CurrentView = new FinishView(FinishViewModel);
                });
            }
            else
            {
                // Reached for any other state, such as Initializing or Applying with no error
                // recorded.
                logger.Log("Continue to finish view");
                FinishViewModel.FinalWord = errorMessage;
                action = new Action(() =>
                {
                    this.CurrentView = new FinishView(FinishViewModel);
                }); 
            }
            // Runs on the UI thread after the current engine callback returns.
            app.Dispatcher.BeginInvoke(action);
        }

        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Downgrade means the installed related bundle is newer. Because && binds tighter than
            // ||, a silent uninstall records every other related operation too.
            if (e.Operation == RelatedOperation.Downgrade)
            {
                this.InstallationState = InstallationState.Newer;
            }
            else if (e.Operation == RelatedOperation.MinorUpdate 
                || e.Operation == RelatedOperation.MajorUpgrade 
                || IsInSilentMode && this.app.Command.Action == LaunchAction.Uninstall)
            {
                bundlesToUpgrade.Add(e.ProductCode);
            }
        }

        private void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            if (this.bundlesToUpgrade.Contains(e.BundleId))
            {
                // Marking a recorded bundle Absent makes this run remove it as part of the
                // upgrade.
                e.State = RequestState.Absent;
            }
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            // Once applying, IsCanceled no longer posts a shutdown.
            this.InstallationState = InstallationState.Applying;
        }

        private void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            this.logger.Log("ExecuteFilesInUse");
            // In silent mode nobody is asked, and e.Result is left as the engine set it.
            if (IsInSilentMode) return;
            var sb = new System.Text.StringBuilder("The following files are in use. Please close the applications that are using them.");
            sb.Append(System.Environment.NewLine);
            foreach (string file in e.Files)
            {
                // Blank entries are skipped, so the list holds only real paths.
                if (!string.IsNullOrWhiteSpace(file))
                {
                    sb.AppendLine(" - " + file);
                }
            }
            // Any answer other than OK cancels, including None when no box could be shown.
            if (MetroMessageBoxExt.Show(sb.ToString(), "Files In Use", System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
            {
                e.Result = Result.Cancel;
            }
        }

        private void ExecuteError(object sender, ErrorEventArgs e)
        {
            this.logger.Log(e.ErrorMessage);
            // In silent mode the error is only logged; nothing is stored and the screen does not
            // change.
            if (!IsInSilentMode)
            {
                this.errorCode = e.ErrorCode;
                // For example, ErrorCode 255 with message "x" gives "Error 255 (0xFF): x".
                this.errorMessage = string.Format("Error {0} (0x{1}): {2}", e.ErrorCode, e.ErrorCode.ToString("X"), e.ErrorMessage);
                // The finish screen is posted before the modal box opens, so it can appear while
                // the box is still shown.
                ActualizeState();
                MetroMessageBoxExt.Show(e.ErrorMessage, "Error", System.Windows.MessageBoxButton.OK);
            }
        }

        #endregion
    }
}
