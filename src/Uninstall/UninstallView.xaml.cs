namespace BootstrapperUI.Uninstall
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UninstallView.xaml
    /// </summary>
    public partial class UninstallView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the UninstallView class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public UninstallView(UninstallViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
