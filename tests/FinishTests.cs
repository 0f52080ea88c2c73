/*
 * Checks that the finish screen's words and run option follow InstallationMode, and that a failed
 * prerequisite found by a later detection keeps its message even after the mode is set to Install.
 */
using BootstrapperUI.Common;
using Xunit;

namespace BootstrapperUI.Tests
{
    /// <summary>
    /// The finish screen's words and run option.
    /// </summary>
    public class FinishTests
    {
        [Fact]
        public void FinalWordsFollowTheModeAndLaterErrorsStand()
        {
            Session session = new Session();
            MainViewModel main = session.Detect();
            main.InstallationMode = InstallationMode.Upgrade;
            Assert.Equal("CLink 4 has been upgraded.", main.FinishViewModel.FinalWord);
            Assert.True(main.FinishViewModel.RunFileOptionChecked && main.FinishViewModel.RunFileOptionEnabled);

            main.InstallationMode = InstallationMode.Uninstall;
            Assert.Equal("CLink 4 has been removed.", main.FinishViewModel.FinalWord);
            Assert.False(main.FinishViewModel.RunFileOptionChecked || main.FinishViewModel.RunFileOptionEnabled);

            main.InstallationMode = InstallationMode.Install;
            // Detecting again with NETFRAMEWORK45 at 0 makes the condition fail; Run(0) handles
            // the queued request and returns once the queue is empty.
            session.Engine.Variables["NETFRAMEWORK45"] = "0";
            session.App.Engine.Detect();
            session.Engine.Run(0);
            Assert.Equal(".NET Framework 4.8 is required.", main.FinishViewModel.FinalWord);
            Assert.False(main.FinishViewModel.RunFileOptionChecked || main.FinishViewModel.RunFileOptionEnabled);
        }
    }
}
