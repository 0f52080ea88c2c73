namespace BootstrapperUI.Common
{
    /// <summary>
    /// Defines current installation mode (install, uninstall, upgrade, etc.).
    /// </summary>
    public enum InstallationMode
    {
        /// <summary>
        /// Undefined mode.
        /// </summary>
        Undefined,

        /// <summary>
        /// Installation mode.
        /// </summary>
        Install,

        /// <summary>
        /// Upgrade mode.
        /// </summary>
        Upgrade,

        /// <summary>
        /// Downgrade mode.
        /// </summary>
        Downgrade,

        /// <summary>
        /// Uninstallmode.
        /// </summary>
        Uninstall,

        /// <summary>
        /// Repair mode.
        /// </summary>
        Repair,

        /// <summary>
        /// Cancel mode.
        /// </summary>
        Cancel,

        /// <summary>
        /// Incorrect version mode.
        /// </summary>
        IncorrectVersion
    }
}
