/*
 * Drives the wizard end to end on the stub engine: each test builds a Session, runs detection,
 * executes a wizard command that queues a plan, and lets PlanAndApply run the plan and then the
 * apply. Results are read from the wizard's model, the engine's log and the state file, which
 * ApplyPlan saves only when the apply ends with status 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BootstrapperUI.Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace BootstrapperUI.Tests
{
    /// <summary>
    /// Plan and apply through the wizard's commands.
    /// </summary>
    public class ApplyTests
    {
        [Fact]
        public void UpgradeRemovesTheOlderBundle()
        {
            Session session = new Session("4.0.0.0");
            session.Detect().UpgradeViewModel.UpgradeCommand.Execute(null);
            session.PlanAndApply();

            Assert.Equal(LaunchAction.Install, session.Main.Model.PlannedAction);
            Assert.Contains("Planned related bundle {related}: Absent", session.Engine.Lines);
            Assert.Equal(new[] { session.Engine.BundleId }, XElement.Load(session.StateFile).Elements().Select(b => (string)b.Attribute("Id")));
        }

        [Fact]
        public void ProgressFollowsTheApplyAndCancelEndsIt()
        {
            Session session = new Session();
            session.Detect().InstallViewModel.InstallCommand.Execute(null);
            session.PlanAndApply();
            Assert.Equal("CLink 4", session.Main.ProgressViewModel.PackageName);
            Assert.Equal(" Copying new files", session.Main.ProgressViewModel.PackageMessage);
            // Overall progress is (i + 1) * 100 / Count, so the last package sends 100.
            Assert.Equal(100, session.Main.ProgressViewModel.Progress);
            Assert.Equal(0, session.Main.Model.Result);
            Assert.Equal(Result.Ok, ((IBootstrapperApplication)session.App).OnExecuteMsiMessage("CLink4", InstallMessage.ActionStart, 0, "Action 10:00:01: CostFinalize", 0, new string[0], 0));
            Assert.Equal(" Copying new files", session.Main.ProgressViewModel.PackageMessage);

            Session canceled = new Session();
            canceled.Detect().InstallViewModel.InstallCommand.Execute(null);
            // The 1602 expected below is StubEngine.Canceled; with that status ApplyPlan does not
            // save, so the state file stays as Session wrote it, empty.
            canceled.App.ApplyBegin += (sender, e) => canceled.Main.IsCanceled = true;
            canceled.PlanAndApply();
            Assert.Equal(1602, canceled.Main.Model.Result);
            Assert.Empty(XElement.Load(canceled.StateFile).Elements());
        }

        [Fact]
        public void FailingPackageEndsTheApplyWithItsCode()
        {
            Session session = new Session();
            // ExecutePackages returns 1603 after OnError and OnExecutePackageComplete, which
            // leaves the state file as Session wrote it.
            session.Engine.Packages.Last().ErrorCode = 1603;
            session.Detect().InstallViewModel.InstallCommand.Execute(null);
            session.PlanAndApply();

            Assert.Equal(1603, session.Main.Model.Result);
            Assert.Empty(XElement.Load(session.StateFile).Elements());
        }

        [Fact]
        public void UninstallRemovesConfigurationFilesOnlyWhenAsked()
        {
            string configFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CLink4");
            // The folder survives unless removal was asked and the uninstall succeeded; a
            // successful Uninstall plan removes this bundle without adding it back, so the bundle
            // stays recorded only after a failure.
            foreach ((bool remove, int errorCode) run in new[] { (false, 0), (true, 0), (true, 1603) })
            {
                Directory.CreateDirectory(configFolder);
                Session session = new Session(installed: true);
                session.Engine.Packages.Last().ErrorCode = run.errorCode;
                session.Detect().UninstallViewModel.RemoveConfigurationFiles = run.remove;
                session.Main.UninstallViewModel.UninstallCommand.Execute(null);
                session.PlanAndApply();

                Assert.Equal(!run.remove || run.errorCode != 0, Directory.Exists(configFolder));
                Assert.Equal(run.errorCode != 0, XElement.Load(session.StateFile).Elements().Any());
            }
        }
    }
}
