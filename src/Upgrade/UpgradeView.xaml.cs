namespace BootstrapperUI.Upgrade
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UpgradeView.xaml
    /// </summary>
    public partial class UpgradeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the UpgradeView class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public UpgradeView(UpgradeViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
