using System;
using System.IO;
using System.Xml.Linq;
using BootstrapperUI;
using Burn;
using ElmetecLink4.BootstrapperUI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BootstrapperUI.Tests
{
    /// <summary>
    /// The wizard loaded by BootstrapperApplicationFactory on the Burn stand-in with the sample bundle.
    /// </summary>
    internal sealed class Session
    {
        /// <summary>
        /// Initializes a new instance of the Session class.
        /// </summary>
        /// <param name="relatedVersion">Version of an installed related bundle, or null.</param>
        /// <param name="installed">Whether the sample bundle itself is installed.</param>
        /// <param name="display">Display on Burn's command line.</param>
        public Session(string relatedVersion = null, bool installed = false, Display display = Display.Full)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string bundleFile = Path.Combine(folder, "Sample", "Bundle.xml");
            File.Copy(
                Path.Combine(folder, "Sample", "BootstrapperApplicationData.xml"),
                Path.Combine(Path.GetDirectoryName(typeof(BundleInfo).Assembly.Location), "BootstrapperApplicationData.xml"),
                true);
            XElement bundle = XElement.Load(bundleFile);
            XElement state = new XElement("State");
            if (installed)
            {
                state.Add(new XElement("Bundle", bundle.Attribute("Id"), bundle.Attribute("UpgradeCode"), bundle.Attribute("Version")));
            }

            if (relatedVersion != null)
            {
                state.Add(new XElement("Bundle", new XAttribute("Id", "{related}"), bundle.Attribute("UpgradeCode"), new XAttribute("Version", relatedVersion)));
            }

            this.StateFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            state.Save(this.StateFile);
            this.Engine = new StubEngine(bundleFile, this.StateFile);
            Command command = StubEngine.CommandFor(LaunchAction.Install, display);
            this.App = (BootstrapperApp)new BootstrapperApplicationFactory().Create(this.Engine, ref command);
            this.Engine.Application = this.App;
        }

        /// <summary>
        /// Gets the Burn stand-in.
        /// </summary>
        public StubEngine Engine { get; private set; }

        /// <summary>
        /// Gets the bootstrapper application that Burn loaded.
        /// </summary>
        public BootstrapperApp App { get; private set; }

        /// <summary>
        /// Gets the main view model, made as Run makes it.
        /// </summary>
        public MainViewModel Main { get; private set; }

        /// <summary>
        /// Gets the stand-in's state file.
        /// </summary>
        public string StateFile { get; private set; }

        /// <summary>
        /// Makes the main view model as Run does and runs detection.
        /// </summary>
        /// <param name="simple">Whether the run is in simple mode.</param>
        /// <returns>The main view model.</returns>
        public MainViewModel Detect(bool simple = false)
        {
            this.Main = new MainViewModel(new BootstrapperModel(this.App), this.App) { IsInSimpleMode = simple };
            this.App.Engine.Detect();
            this.Engine.Run(0);
            return this.Main;
        }

        /// <summary>
        /// Runs the plan that a command asked for, then the apply that OnPlanComplete starts once it
        /// has posted the progress screen.
        /// </summary>
        public void PlanAndApply()
        {
            this.Engine.Run(0);
            this.Main.ApplyAction();
            this.Engine.Run(0);
        }
    }
}
