namespace BootstrapperUI.Finish
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FinishView.xaml
    /// </summary>
    public partial class FinishView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the FinishView class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public FinishView(FinishViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
