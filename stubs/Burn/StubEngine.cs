/*
 * Stand-in for WiX's Burn engine, which can't be had here. It reads a bundle file and the packages of
 * the BootstrapperApplicationData.xml beside it, keeps the bundles installed in a state file, and
 * carries out Detect, Plan and Apply requests one at a time in Run, calling the bootstrapper's
 * callbacks in Burn's order. Members that the wizard does not call throw NotImplementedException.
 */
namespace Burn
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// A plain engine that serves a bootstrapper application from a bundle file and a state file.
    /// </summary>
    public class StubEngine : IBootstrapperEngine
    {
        /// <summary>
        /// Status of an apply that a callback canceled.
        /// </summary>
        public const int Canceled = 1602;

        /// <summary>
        /// The MSI message sent as each package starts.
        /// </summary>
        private const string ActionStart = "Action 10:00:00: InstallFiles. Copying new files";

        /// <summary>
        /// HRESULT for a buffer too small.
        /// </summary>
        private const int MoreData = unchecked((int)0x800700EA);

        /// <summary>
        /// HRESULT for an unknown variable.
        /// </summary>
        private const int NotFound = unchecked((int)0x80070490);

        /// <summary>
        /// Requests waiting for Run.
        /// </summary>
        private readonly BlockingCollection<Action> requests = new BlockingCollection<Action>();

        /// <summary>
        /// Related bundles that the last plan marked Absent.
        /// </summary>
        private readonly List<string> absent = new List<string>();

        /// <summary>
        /// Path of the state file.
        /// </summary>
        private readonly string stateFile;

        /// <summary>
        /// The bundles installed.
        /// </summary>
        private readonly XElement state;

        /// <summary>
        /// Action of the last plan.
        /// </summary>
        private LaunchAction plannedAction;

        /// <summary>
        /// Code handed to Quit; null until then.
        /// </summary>
        private int? exitCode;

        /// <summary>
        /// Initializes a new instance of the StubEngine class.
        /// </summary>
        /// <param name="bundleFile">The bundle file; BootstrapperApplicationData.xml lies beside it.</param>
        /// <param name="stateFile">The state file; a missing one means nothing is installed.</param>
        public StubEngine(string bundleFile, string stateFile)
        {
            XElement bundle = XElement.Load(bundleFile);
            this.BundleId = (string)bundle.Attribute("Id");
            this.UpgradeCode = (string)bundle.Attribute("UpgradeCode");
            this.Version = new Version((string)bundle.Attribute("Version"));
            this.Variables = bundle.Elements("Variable").ToDictionary(v => (string)v.Attribute("Name"), v => (string)v.Attribute("Value"));
            this.Variables["WixBundleName"] = (string)bundle.Attribute("Name");
            XNamespace data = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            this.Packages = XElement.Load(Path.Combine(Path.GetDirectoryName(bundleFile), "BootstrapperApplicationData.xml"))
                .Elements(data + "WixPackageProperties")
                .Select(row =>
                {
                    string id = (string)row.Attribute("Package");
                    XElement p = bundle.Elements("Package").FirstOrDefault(e => (string)e.Attribute("Id") == id) ?? new XElement("Package");
                    return new StubPackage
                    {
                        Id = id,
                        ErrorCode = (int?)p.Attribute("ErrorCode") ?? 0,
                        ErrorMessage = (string)p.Attribute("ErrorMessage"),
                        Files = p.Elements("File").Select(f => f.Value).ToArray(),
                    };
                })
                .ToList();
            this.stateFile = stateFile;
            this.state = File.Exists(stateFile) ? XElement.Load(stateFile) : new XElement("State");
        }

        /// <summary>
        /// Gets or sets the bootstrapper application that the engine calls back.
        /// </summary>
        public IBootstrapperApplication Application { get; set; }

        /// <summary>
        /// Gets this bundle's id.
        /// </summary>
        public string BundleId { get; private set; }

        /// <summary>
        /// Gets the upgrade code that relates bundles.
        /// </summary>
        public string UpgradeCode { get; private set; }

        /// <summary>
        /// Gets this bundle's version.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets Burn's variables.
        /// </summary>
        public Dictionary<string, string> Variables { get; private set; }

        /// <summary>
        /// Gets the packages, in their order.
        /// </summary>
        public List<StubPackage> Packages { get; private set; }

        /// <summary>
        /// Gets the lines written to the log.
        /// </summary>
        public List<string> Lines { get; } = new List<string>();

        /// <summary>
        /// Gets or sets whether log lines are also written to the console.
        /// </summary>
        public bool Echo { get; set; }

        /// <summary>
        /// Makes the command line that Burn hands to the bootstrapper.
        /// </summary>
        /// <param name="action">Action asked for.</param>
        /// <param name="display">Display asked for.</param>
        /// <returns>The command.</returns>
        public static Command CommandFor(LaunchAction action, Display display)
        {
            object command = new Command();
            typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, action);
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, display);
            return (Command)command;
        }

        /// <summary>
        /// Carries out requests, one at a time, until Quit.
        /// </summary>
        /// <param name="millisecondsTimeout">How long to wait for a next request; 0 stops once none is left.</param>
        /// <returns>Quit's code, or null when no request came in time.</returns>
        public int? Run(int millisecondsTimeout)
        {
            Action request;
            while (this.exitCode == null && this.requests.TryTake(out request, millisecondsTimeout))
            {
                request();
            }

            return this.exitCode;
        }

        /// <inheritdoc />
        public void Detect(IntPtr hwndParent)
        {
            this.requests.Add(this.DetectBundles);
        }

        /// <inheritdoc />
        public void Plan(LaunchAction action)
        {
            this.requests.Add(() => this.PlanBundles(action));
        }

        /// <inheritdoc />
        public void Apply(IntPtr hwndParent)
        {
            this.requests.Add(this.ApplyPlan);
        }

        /// <inheritdoc />
        public void Quit(int dwExitCode)
        {
            this.requests.Add(() => this.exitCode = dwExitCode);
        }

        /// <inheritdoc />
        public void Log(LogLevel level, string wzMessage)
        {
            lock (this.Lines)
            {
                this.Lines.Add(wzMessage);
            }

            if (this.Echo)
            {
                Console.WriteLine(wzMessage);
            }
        }

        /// <inheritdoc />
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value;
            if (!this.Variables.TryGetValue(wzVariable, out value))
            {
                return NotFound;
            }

            if (value.Length >= pcchValue)
            {
                pcchValue = value.Length + 1;
                return MoreData;
            }

            Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
            return 0;
        }

        /// <inheritdoc />
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string value;
            string result = Regex.Replace(wzIn, @"\[(\w+)\]", m => this.Variables.TryGetValue(m.Groups[1].Value, out value) ? value : string.Empty);
            if (result.Length >= pcchOut)
            {
                pcchOut = result.Length;
                return MoreData;
            }

            wzOut.Append(result);
            pcchOut = result.Length;
            return 0;
        }

        /// <inheritdoc />
        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            Match m = Regex.Match(wzCondition, @"^\s*(NOT\s+)?(\w+)\s*(?:(<>|>=|<=|=|<|>)\s*(v?)([\d.]+))?\s*$");
            string value;
            if (!m.Success || !this.Variables.TryGetValue(m.Groups[2].Value, out value))
            {
                pf = m.Success && m.Groups[1].Success && !m.Groups[3].Success;
                return;
            }

            if (m.Groups[3].Success)
            {
                string op = m.Groups[3].Value;
                int c = m.Groups[4].Length > 0
                    ? new Version(value.TrimStart('v')).CompareTo(new Version(m.Groups[5].Value))
                    : long.Parse(value).CompareTo(long.Parse(m.Groups[5].Value));
                pf = (op.Contains("<") && c < 0) || (op.Contains(">") && c > 0) || (op.Contains("=") && c == 0);
            }
            else
            {
                pf = value.Length > 0 && value != "0";
            }

            pf ^= m.Groups[1].Success;
        }

        /// <summary>
        /// Calls the bootstrapper; a callback that throws is logged and answers None, as in Burn.
        /// </summary>
        /// <param name="callback">The call.</param>
        /// <returns>The bootstrapper's answer.</returns>
        private Result Call(Func<IBootstrapperApplication, Result> callback)
        {
            try
            {
                return callback(this.Application);
            }
            catch (Exception e)
            {
                this.Log(LogLevel.Error, "Bootstrapper callback failed: " + e.GetType().Name + ": " + e.Message);
                return Result.None;
            }
        }

        /// <summary>
        /// Calls the bootstrapper and tells whether it answered Cancel.
        /// </summary>
        /// <param name="callback">The call.</param>
        /// <returns>True when the answer is Cancel.</returns>
        private bool Cancels(Func<IBootstrapperApplication, Result> callback)
        {
            return this.Call(callback) == Result.Cancel;
        }

        /// <summary>
        /// Gets the installed bundles that share this bundle's upgrade code.
        /// </summary>
        /// <returns>The related bundles.</returns>
        private List<XElement> RelatedBundles()
        {
            return this.state.Elements("Bundle")
                .Where(b => (string)b.Attribute("UpgradeCode") == this.UpgradeCode && (string)b.Attribute("Id") != this.BundleId)
                .ToList();
        }

        /// <summary>
        /// Carries out Detect.
        /// </summary>
        private void DetectBundles()
        {
            bool installed = this.state.Elements("Bundle").Any(b => (string)b.Attribute("Id") == this.BundleId);
            this.Call(ba => ba.OnDetectBegin(installed, this.Packages.Count));
            foreach (XElement related in this.RelatedBundles())
            {
                Version version = new Version((string)related.Attribute("Version"));
                RelatedOperation operation = version < this.Version ? RelatedOperation.MajorUpgrade
                    : version > this.Version ? RelatedOperation.Downgrade : RelatedOperation.None;
                long packed = ((long)version.Major << 48) | ((long)version.Minor << 32) | ((long)version.Build << 16) | (long)version.Revision;
                this.Call(ba => ba.OnDetectRelatedBundle((string)related.Attribute("Id"), RelationType.Upgrade, string.Empty, true, packed, operation));
            }

            this.Call(ba => { ba.OnDetectComplete(0); return Result.Ok; });
        }

        /// <summary>
        /// Carries out Plan.
        /// </summary>
        /// <param name="action">Action to plan.</param>
        private void PlanBundles(LaunchAction action)
        {
            this.plannedAction = action;
            this.absent.Clear();
            this.Call(ba => ba.OnPlanBegin(this.Packages.Count));
            foreach (XElement related in this.RelatedBundles())
            {
                string id = (string)related.Attribute("Id");
                RequestState requested = RequestState.None;
                this.Call(ba => ba.OnPlanRelatedBundle(id, ref requested));
                this.Log(LogLevel.Standard, "Planned related bundle " + id + ": " + requested);
                if (requested == RequestState.Absent)
                {
                    this.absent.Add(id);
                }
            }

            this.Call(ba => { ba.OnPlanComplete(0); return Result.Ok; });
        }

        /// <summary>
        /// Carries out Apply: runs the packages, then records the outcome in the state file.
        /// </summary>
        private void ApplyPlan()
        {
            int status = this.Cancels(ba => ba.OnApplyBegin()) ? Canceled : this.ExecutePackages();
            if (status == 0)
            {
                this.state.Elements("Bundle")
                    .Where(b => (string)b.Attribute("Id") == this.BundleId || this.absent.Contains((string)b.Attribute("Id")))
                    .Remove();
                if (this.plannedAction != LaunchAction.Uninstall)
                {
                    this.state.Add(new XElement(
                        "Bundle",
                        new XAttribute("Id", this.BundleId),
                        new XAttribute("UpgradeCode", this.UpgradeCode),
                        new XAttribute("Version", this.Version)));
                }

                this.state.Save(this.stateFile);
            }

            this.Call(ba => { ba.OnApplyComplete(status, ApplyRestart.None); return Result.Ok; });
        }

        /// <summary>
        /// Caches and executes each package.
        /// </summary>
        /// <returns>0, the failing package's error code, or Canceled.</returns>
        private int ExecutePackages()
        {
            for (int i = 0; i < this.Packages.Count; i++)
            {
                StubPackage package = this.Packages[i];
                string id = package.Id;
                int overall = (i + 1) * 100 / this.Packages.Count;
                if (this.Cancels(ba => ba.OnCacheAcquireProgress(id, id, 100, 100, overall))
                    || this.Cancels(ba => ba.OnCacheAcquireComplete(id, id, 0, 0))
                    || this.Cancels(ba => ba.OnExecutePackageBegin(id, true))
                    || this.Cancels(ba => ba.OnExecuteMsiMessage(id, InstallMessage.ActionStart, 0, ActionStart, 0, new string[0], 0))
                    || this.Cancels(ba => ba.OnExecuteProgress(id, 100, overall))
                    || this.Cancels(ba => ba.OnProgress(100, overall))
                    || (package.Files.Length > 0 && this.Cancels(ba => ba.OnExecuteFilesInUse(id, package.Files.Length, package.Files))))
                {
                    return Canceled;
                }

                if (package.ErrorCode != 0)
                {
                    this.Call(ba => ba.OnError(ErrorType.WindowsInstaller, id, package.ErrorCode, package.ErrorMessage, 0, 0, new string[0], 0));
                }

                if (this.Cancels(ba => ba.OnExecutePackageComplete(id, package.ErrorCode, ApplyRestart.None, 0)))
                {
                    return Canceled;
                }

                if (package.ErrorCode != 0)
                {
                    return package.ErrorCode;
                }
            }

            return 0;
        }

        /// <inheritdoc />
        public void CloseSplashScreen() => throw new NotImplementedException();

        /// <inheritdoc />
        public int Elevate(IntPtr hwndParent) => throw new NotImplementedException();

        /// <inheritdoc />
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotImplementedException();

        /// <inheritdoc />
        public void GetPackageCount(out int pcPackages) => throw new NotImplementedException();

        /// <inheritdoc />
        public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotImplementedException();

        /// <inheritdoc />
        public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotImplementedException();

        /// <inheritdoc />
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SetVariableString(string wzVariable, IntPtr wzValue) => throw new NotImplementedException();

        /// <inheritdoc />
        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotImplementedException();
    }
}
