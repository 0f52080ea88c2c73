using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BootstrapperUI.Common;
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

            Assert.Equal(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install, session.Main.Model.PlannedAction);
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
            Assert.Equal(100, session.Main.ProgressViewModel.Progress);
            Assert.Equal(0, session.Main.Model.Result);

            Session canceled = new Session();
            canceled.Detect().InstallViewModel.InstallCommand.Execute(null);
            canceled.App.ApplyBegin += (sender, e) => canceled.Main.IsCanceled = true;
            canceled.PlanAndApply();
            Assert.Equal(1602, canceled.Main.Model.Result);
            Assert.Empty(XElement.Load(canceled.StateFile).Elements());
        }

        [Fact]
        public void FailingPackageEndsTheApplyWithItsCode()
        {
            Session session = new Session();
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
            foreach (bool remove in new[] { false, true })
            {
                Directory.CreateDirectory(configFolder);
                Session session = new Session(installed: true);
                session.Detect().UninstallViewModel.RemoveConfigurationFiles = remove;
                session.Main.UninstallViewModel.UninstallCommand.Execute(null);
                session.PlanAndApply();

                Assert.Equal(!remove, Directory.Exists(configFolder));
                Assert.Empty(XElement.Load(session.StateFile).Elements());
            }
        }
    }
}
