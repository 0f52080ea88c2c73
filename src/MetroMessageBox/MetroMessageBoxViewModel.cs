namespace BootstrapperUI.MetroMessageBox
{
    using System.Windows;

    /// <summary>
    /// Defines data context for the themed message box.
    /// </summary>
    public class MetroMessageBoxViewModel
    {
        /// <summary>
        /// Initializes a new instance of the MetroMessageBoxViewModel class.
        /// </summary>
        /// <param name="message">Message shown.</param>
        /// <param name="title">Title shown.</param>
        /// <param name="buttons">Buttons offered.</param>
        public MetroMessageBoxViewModel(string message, string title, MessageBoxButton buttons)
        {
            this.Message = message;
            this.Title = title;
            this.ShowYesNo = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel;
            this.ShowOk = buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel;
            this.ShowCancel = buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel;
        }

        /// <summary>
        /// Gets the message shown.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the title shown.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets whether the Yes and No buttons are shown.
        /// </summary>
        public bool ShowYesNo { get; private set; }

        /// <summary>
        /// Gets whether the OK button is shown.
        /// </summary>
        public bool ShowOk { get; private set; }

        /// <summary>
        /// Gets whether the Cancel button is shown.
        /// </summary>
        public bool ShowCancel { get; private set; }

        /// <summary>
        /// Gets or sets the button that closed the box; None until one does.
        /// </summary>
        public MessageBoxResult Result { get; set; }
    }
}
