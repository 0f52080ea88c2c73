namespace BootstrapperUI
{
    /// <summary>
    /// One package of the bundle.
    /// </summary>
    public class PackageInfo
    {
        /// <summary>
        /// Initializes a new instance of the PackageInfo class.
        /// </summary>
        /// <param name="id">Package id.</param>
        /// <param name="displayName">Name shown while the package runs.</param>
        public PackageInfo(string id, string displayName)
        {
            this.Id = id;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Gets the package id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the name shown while the package runs.
        /// </summary>
        public string DisplayName { get; private set; }
    }
}
