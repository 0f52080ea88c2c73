namespace BootstrapperUI.Install
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    public partial class InstallView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the InstallView class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public InstallView(InstallViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
            this.LicenseText.Text = BootstrapperUI.Resources.license;
        }
    }
}
