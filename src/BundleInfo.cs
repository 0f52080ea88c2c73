namespace BootstrapperUI
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The bundle's packages and conditions, read from the BootstrapperApplicationData.xml that Burn lays
    /// beside the bootstrapper assembly.
    /// </summary>
    public class BundleInfo
    {
        /// <summary>
        /// XML namespace of BootstrapperApplicationData.xml.
        /// </summary>
        private static readonly XNamespace Data = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>
        /// Initializes a new instance of the BundleInfo class from BootstrapperApplicationData.xml.
        /// </summary>
        public BundleInfo()
        {
            string folder = Path.GetDirectoryName(typeof(BundleInfo).Assembly.Location);
            XElement root = XElement.Load(Path.Combine(folder, "BootstrapperApplicationData.xml"));
            this.Packages = root.Elements(Data + "WixPackageProperties")
                .Select(row => new PackageInfo((string)row.Attribute("Package"), (string)row.Attribute("DisplayName")))
                .ToList();
            this.Conditions = root.Elements(Data + "WixBalCondition")
                .Select(row => new ConditionInfo((string)row.Attribute("Condition"), (string)row.Attribute("Message")))
                .ToList();
        }

        /// <summary>
        /// Gets the bundle's packages.
        /// </summary>
        public IList<PackageInfo> Packages { get; private set; }

        /// <summary>
        /// Gets the bundle's conditions, in their order.
        /// </summary>
        public IList<ConditionInfo> Conditions { get; private set; }
    }
}
