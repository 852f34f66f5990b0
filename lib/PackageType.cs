namespace Kubeops.Lima.Lib
{
    /// <summary>
    /// The types of packages on the software hub.
    /// </summary>
    public enum PackageType
    {
        /// <summary>
        /// Kubernetes, container runtimes and other maintenance packages.
        /// </summary>
        PACKAGE_MAINTENANCE,

        /// <summary>
        /// Overlay network packages.
        /// </summary>
        PACKAGE_CNIMETALLB
    }
}
