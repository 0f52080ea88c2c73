namespace BootstrapperUI.Common
{
    using ElmetecLink4.BootstrapperUI;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Writes lines to Burn's log.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Application whose engine keeps the log.
        /// </summary>
        private readonly BootstrapperApp app;

        /// <summary>
        /// Initializes a new instance of the Logger class.
        /// </summary>
        /// <param name="bootstrapperApp">Bootstrapper application.</param>
        public Logger(BootstrapperApp bootstrapperApp)
        {
            this.app = bootstrapperApp;
        }

        /// <summary>
        /// Writes a line to Burn's log.
        /// </summary>
        /// <param name="message">The line.</param>
        public void Log(string message)
        {
            this.app.Engine.Log(LogLevel.Standard, message);
        }
    }
}
