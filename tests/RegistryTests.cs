/*
 * Exercises the registry helpers directly: the Windows and previous-CLink version checks, and the
 * repair of USB device parameters. Each test writes keys under HKLM, checks the helper's answer on
 * both sides of its boundary, and then deletes what it wrote.
 */
using System;
using BootstrapperUI.Common;
using Microsoft.Win32;
using Xunit;

namespace BootstrapperUI.Tests
{
    /// <summary>
    /// The registry rules, on Mono's registry; each test removes what it writes.
    /// </summary>
    public class RegistryTests
    {
        [Fact]
        public void VersionChecksTellOldWindowsAndOldCLink()
        {
            Logger logger = new Logger(new Session().App);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // 6.0 is refused and 6.1 accepted, so the boundary lies between them.
                key.SetValue("CurrentVersion", "6.0");
                Assert.False(RegistryUtil.CheckVersion(logger));
                key.SetValue("CurrentVersion", "6.1");
                Assert.True(RegistryUtil.CheckVersion(logger));
                key.DeleteValue("CurrentVersion");
            }

            const string Product = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CLinkTest";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Product))
            {
                // An uninstall entry named CLink 3 counts as a previous version at 3.9.1 but not
                // at 4.0.
                key.SetValue("DisplayName", "CLink 3");
                key.SetValue("DisplayVersion", "3.9.1");
                Assert.True(RegistryUtil.PreviousVersionInstalled(logger));
                key.SetValue("DisplayVersion", "4.0");
                Assert.False(RegistryUtil.PreviousVersionInstalled(logger));
            }

            Registry.LocalMachine.DeleteSubKeyTree(Product);
        }

        [Fact]
        public void FixUpRegistryResetsBadDeviceParameters()
        {
            const string Device = @"SYSTEM\CurrentControlSet\Enum\USB\VID_1B1C&PID_0C04\Test";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Device + @"\Device Parameters"))
            {
                // Both values start at 1, one as a DWORD and one as a one-byte binary; the checks
                // below expect each reset to 0 in its own kind.
                key.SetValue("DeviceSelectiveSuspended", 1, RegistryValueKind.DWord);
                key.SetValue("AllowIdleIrpInD3", new byte[] { 1 }, RegistryValueKind.Binary);
            }

            Assert.True(CoolitRegistryWorkaround.FixUpRegistry());
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Device + @"\Device Parameters"))
            {
                Assert.Equal(0, key.GetValue("DeviceSelectiveSuspended"));
                Assert.Equal(new byte[] { 0 }, key.GetValue("AllowIdleIrpInD3"));
            }

            // A second pass finds nothing to reset and returns false, so the result tells whether
            // anything was changed.
            Assert.False(CoolitRegistryWorkaround.FixUpRegistry());

            Registry.LocalMachine.DeleteSubKeyTree(Device);
        }
    }
}
