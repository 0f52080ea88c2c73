namespace BootstrapperUI.Common
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// Registry checks that decide whether the wizard may go on after detection.
    /// </summary>
    public static class RegistryUtil
    {
        /// <summary>
        /// Key that holds the Windows version.
        /// </summary>
        private const string WindowsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Key that holds one subkey per installed product.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Checks that Windows is Windows 7 (6.1) or newer.
        /// </summary>
        /// <param name="logger">Logger for what was read.</param>
        /// <returns>False when Windows is older than 6.1; true otherwise, and when the version is missing.</returns>
        public static bool CheckVersion(Logger logger)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsKey))
            {
                string version = key == null ? null : key.GetValue("CurrentVersion") as string;
                logger.Log("Windows CurrentVersion = " + (version ?? "(missing)"));
                return version == null || new Version(version) >= new Version(6, 1);
            }
        }

        /// <summary>
        /// Looks for a CLink before version 4 among the installed products.
        /// </summary>
        /// <param name="logger">Logger for what was read.</param>
        /// <returns>True when such a CLink is installed.</returns>
        public static bool PreviousVersionInstalled(Logger logger)
        {
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                {
                    return false;
                }

                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey product = uninstall.OpenSubKey(name))
                    {
                        string displayName = product.GetValue("DisplayName") as string;
                        string displayVersion = product.GetValue("DisplayVersion") as string;
                        Version version;
                        if (displayName != null && displayName.StartsWith("CLink"))
                        {
                            logger.Log("Found " + displayName + " " + displayVersion);
                            if (Version.TryParse(displayVersion, out version) && version < new Version(4, 0))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
