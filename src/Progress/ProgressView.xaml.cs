/*
 * Hosts the progress screen; DataContext is set before InitializeComponent so its bindings resolve
 * against the given view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BootstrapperUI.Progress
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView(ProgressViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
