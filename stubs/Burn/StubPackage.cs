/*
 * Stand-in for WiX's Burn engine, which can't be had here: one package of the stand-in's bundle.
 */
namespace Burn
{
    /// <summary>
    /// A package as the stand-in runs it: its id, and optionally a failure or files in use.
    /// </summary>
    public class StubPackage
    {
        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the error code the package fails with; 0 when it succeeds.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the message of the failure.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the files reported in use while the package runs.
        /// </summary>
        public string[] Files { get; set; }
    }
}
