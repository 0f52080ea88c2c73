/*
 * Stand-in for WiX's Burn, which can't be had here: the host example. It loads the bootstrapper as
 * Burn's managed host does, in an application domain configured by BootstrapperCore.config, and
 * serves the stand-in engine's requests until Quit.
 * Usage: Burn.exe BUNDLE_FILE [-quiet] [-passive] [-uninstall]
 */
namespace Burn
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// The host example's entry point.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the bootstrapper for the bundle file and runs the engine until Quit.
        /// </summary>
        /// <param name="args">The bundle file and Burn's switches.</param>
        /// <returns>Quit's code.</returns>
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                AppDomainSetup setup = new AppDomainSetup
                {
                    ApplicationBase = folder,
                    ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config"),
                };
                return AppDomain.CreateDomain("Bootstrapper", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }

            File.Copy(
                Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), "BootstrapperApplicationData.xml"),
                Path.Combine(folder, "BootstrapperApplicationData.xml"),
                true);
            StubEngine engine = new StubEngine(args[0], Path.Combine(folder, "state.xml")) { Echo = true };
            Command command = StubEngine.CommandFor(
                args.Contains("-uninstall") ? LaunchAction.Uninstall : LaunchAction.Install,
                args.Contains("-quiet") ? Display.None : args.Contains("-passive") ? Display.Passive : Display.Full);
            engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
            engine.Application.OnStartup();
            return engine.Run(Timeout.Infinite).Value;
        }
    }
}
