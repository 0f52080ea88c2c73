/*
 * Checks how detection on the stub engine steers the wizard: each Session seeds the state file
 * with this bundle, with a related bundle at a chosen version, or with nothing. The tests then
 * read the resulting state, mode, final words and log lines. The second test runs the whole silent
 * startup against registry values written for it.
 */
using System.Collections.Generic;
using BootstrapperUI.Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Xunit;

namespace BootstrapperUI.Tests
{
    /// <summary>
    /// Detection picks the wizard's path.
    /// </summary>
    public class DetectTests
    {
        [Fact]
        public void DetectionPicksEachPath()
        {
            Session install = new Session();
            Assert.Equal(InstallationState.NotPresent, install.Detect().InstallationState);
            Assert.Contains("InstallationState.NotPresent. CLink will be installed", install.Engine.Lines);

            Session upgrade = new Session("4.0.0.0");
            Assert.True(upgrade.Detect().HasBundlesToUpdate);
            Assert.Contains("InstallationState.NotPresent. CLink will be upgraded! Bundles to upgrade = 1", upgrade.Engine.Lines);

            Session simpleUpgrade = new Session("4.0.0.0");
            simpleUpgrade.Detect(simple: true);
            Assert.Contains("InstallationState.NotPresent. CLink will be upgraded!(Simple mode). Bundles to upgrade = 1", simpleUpgrade.Engine.Lines);

            // With this bundle in the state file, DetectBundles passes installed as true to
            // OnDetectBegin.
            Session uninstall = new Session(installed: true);
            Assert.Equal(InstallationState.Present, uninstall.Detect().InstallationState);
            Assert.Contains("InstallationState.Present", uninstall.Engine.Lines);

            MainViewModel downgrade = new Session("5.0.0.0").Detect();
            Assert.Equal(InstallationMode.Downgrade, downgrade.InstallationMode);
            Assert.Equal("A newer version of CLink 4 is already installed.", downgrade.FinishViewModel.FinalWord);

            Session condition = new Session();
            // Variables set on the engine before Detect are what EvaluateCondition and
            // GetVariableString read; this value makes the prerequisite check fail.
            condition.Engine.Variables["NETFRAMEWORK45"] = "461808";
            Assert.Equal(InstallationState.ConditionFailed, condition.Detect().InstallationState);
            Assert.Equal(".NET Framework 4.8 is required.", condition.Main.FinishViewModel.FinalWord);
        }

        [Fact]
        public void SilentRunClosesByItselfOnUnsupportedWindowsOrPreviousCLink()
        {
            Assert.Contains(
                "InstallationMode = IncorrectVersion",
                StartSilently(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", "6.0"));
            Assert.Contains(
                "Previous version is installed",
                StartSilently(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CLinkTest", "DisplayName", "CLink 3", "DisplayVersion", "3.0"));
        }

        /// <summary>
        /// Starts the wizard through Run in silent mode with the given registry values, which it removes
        /// afterwards, and checks that it quits without handing a screen to the dispatcher.
        /// </summary>
        /// <param name="keyPath">Key under HKLM.</param>
        /// <param name="namesAndValues">Value names, each followed by its value.</param>
        /// <returns>The engine's log lines.</returns>
        private static List<string> StartSilently(string keyPath, params string[] namesAndValues)
        {
            Session session = new Session(display: Display.None);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }

                try
                {
                    ((IBootstrapperApplication)session.App).OnStartup();
                    // Run waits up to ten seconds for each next request and returns Quit's code,
                    // or null if none came, so 0 shows the wizard quit on its own.
                    Assert.Equal(0, session.Engine.Run(10000));
                }
                finally
                {
                    // Only the values are deleted; the key itself is left in place.
                    for (int i = 0; i < namesAndValues.Length; i += 2)
                    {
                        key.DeleteValue(namesAndValues[i]);
                    }
                }
            }

            // Call logs any callback that throws and answers None instead, so this check catches
            // failures the run would otherwise swallow.
            Assert.DoesNotContain(session.Engine.Lines, line => line.StartsWith("Bootstrapper callback failed"));
            return session.Engine.Lines;
        }
    }
}
