/*
 * Shows a themed modal message box over the main window. MetroMessageBoxExt.Show finds the
 * MainViewModel on the main window and raises its overlay. It then shows the dialog and reads the
 * result that a button handler wrote into the view model, lowering the overlay in finally. The
 * window re-centres itself on the work area every time it is activated.
 */
using BootstrapperUI;
using BootstrapperUI.Common;
using ElmetecLink4.BootstrapperUI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BootstrapperUI.MetroMessageBox
{
    /// <summary>
    /// Interaction logic for MetroMessageBoxView.xaml
    /// </summary>
    public partial class MetroMessageBoxView : Window
    {
        public MetroMessageBoxView(MetroMessageBoxViewModel model)
        {
            this.DataContext = model;
            // The main window is set as owner so that the dialog stays above it.
            this.Owner = Application.Current.MainWindow;
            this.Topmost = true;
            InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            // ActualWidth is known once the window is laid out. For example, a 1920x1040 work area
            // at 0,0 and a 400x200 window give Left 760 and Top 420.
            this.Left = (SystemParameters.WorkArea.Width - this.ActualWidth) / 2 + SystemParameters.WorkArea.Left;
            this.Top = (SystemParameters.WorkArea.Height - this.ActualHeight) / 2 + SystemParameters.WorkArea.Top;
            base.OnActivated(e);
        }

        /// <summary>
        /// Each button handler writes its result into the view model before closing, and Show reads
        /// that value after ShowDialog returns.
        /// </summary>
        private void YesClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MetroMessageBoxViewModel).Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void NoClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MetroMessageBoxViewModel).Result = MessageBoxResult.No;
            this.Close();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MetroMessageBoxViewModel).Result = MessageBoxResult.OK;
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MetroMessageBoxViewModel).Result = MessageBoxResult.Cancel;
            this.Close();
        }
    }

    public static class MetroMessageBoxExt
    {
        public static MessageBoxResult Show(string message, string title, MessageBoxButton buttons)
        {
            MessageBoxResult result = MessageBoxResult.None;
            // When the main window's DataContext is not a MainViewModel, no box is shown and None
            // is returned.
            MainViewModel model = Application.Current.MainWindow.DataContext as MainViewModel;
            if (model != null)
            {
                try
                {
                    model.ShowOverlay();    
                    var viewModel = new MetroMessageBoxViewModel(message, title, buttons);
                    var messageBox = new MetroMessageBoxView(viewModel);
                    messageBox.ShowDialog();

                    result = viewModel.Result;
                } finally
                {
                    // Runs even if showing the box throws, so the overlay counter stays balanced.
                    model.HideOverlay();
                }
            }
            return result;
        }

        public static void Show(string message)
        {
            Show(message, "System Message", MessageBoxButton.OK);
        }
    }
}
