namespace BootstrapperUI
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        /// <summary>
        /// Initializes a new instance of the MainView class.
        /// </summary>
        /// <param name="viewModel">The main view model.</param>
        public MainView(MainViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }

        /// <summary>
        /// Keeps the window open and asks to cancel; a confirmed cancel shuts the wizard down.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Closing event argument.</param>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            (this.DataContext as MainViewModel).RequestCancel();
        }
    }
}
