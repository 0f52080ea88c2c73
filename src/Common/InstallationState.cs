namespace BootstrapperUI.Common
{
    /// <summary>
    /// Defines available states for the installation package.
    /// </summary>
    public enum InstallationState
    {
        /// <summary>
        /// App initilization.
        /// </summary>
        Initializing,

        /// <summary>
        /// The application package is currently installed.
        /// </summary>
        Present,

        /// <summary>
        /// The application package is not currently installed.
        /// </summary>
        NotPresent,

        /// <summary>
        /// A newer version of the package is currently installed.
        /// </summary>
        Newer,

        /// <summary>
        /// Installation prorgess.
        /// </summary>
        Applying,

        /// <summary>
        /// Installation was applied.
        /// </summary>
        Applied,

        /// <summary>
        /// Bundle's conditions was failed.
        /// </summary>
        ConditionFailed,

        /// <summary>
        /// Error occurred during installation.
        /// </summary>
        Failed
    }
}
