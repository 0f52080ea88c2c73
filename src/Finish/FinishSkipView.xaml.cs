namespace BootstrapperUI.Finish
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FinishSkipView.xaml
    /// </summary>
    public partial class FinishSkipView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the FinishSkipView class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public FinishSkipView(FinishSkipViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
