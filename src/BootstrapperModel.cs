namespace BootstrapperUI
{
    using ElmetecLink4.BootstrapperUI;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// What the wizard knows of the bundle and of the run: its name, packages, planned action and result.
    /// </summary>
    public class BootstrapperModel
    {
        /// <summary>
        /// Application whose engine holds the bundle's variables.
        /// </summary>
        private readonly BootstrapperApp app;

        /// <summary>
        /// Initializes a new instance of the BootstrapperModel class.
        /// </summary>
        /// <param name="bootstrapperApp">Bootstrapper application.</param>
        public BootstrapperModel(BootstrapperApp bootstrapperApp)
        {
            this.app = bootstrapperApp;
            this.BundleInfo = new BundleInfo();
        }

        /// <summary>
        /// Gets the bundle's name, Burn's variable WixBundleName.
        /// </summary>
        public string ProductName
        {
            get { return this.app.Engine.StringVariables["WixBundleName"]; }
        }

        /// <summary>
        /// Gets or sets the action last planned.
        /// </summary>
        public LaunchAction PlannedAction { get; set; }

        /// <summary>
        /// Gets or sets the apply's status, handed to Burn when the wizard quits.
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Gets the packages and conditions of the bundle.
        /// </summary>
        public BundleInfo BundleInfo { get; private set; }
    }
}
