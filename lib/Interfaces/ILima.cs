namespace Kubeops.Lima.Lib.Interfaces
{
    /// <summary>
    /// The calls that lima's commands make to the library. Each returns the exit code: 0 when done, 1 on an error.
    /// </summary>
    public interface ILima
    {
        /// <summary>
        /// Sets the log level by name; null keeps the current level.
        /// </summary>
        /// <param name="logLevel">Error, Warning, Info, Debug1, Debug2 or Debug3, in any case.</param>
        void SetLogLevel(string? logLevel);

        /// <summary>
        /// Prints the version of the library.
        /// </summary>
        int Version();

        /// <summary>
        /// Prints the software hub's packages of a type.
        /// </summary>
        int GetPackages(PackageType packageType);

        /// <summary>
        /// Downloads maintenance packages, each given as name:version.
        /// </summary>
        int PullMaintenance(string[] packageList);

        /// <summary>
        /// Creates a cluster from a yaml configuration file.
        /// </summary>
        int CreateCluster(string yamlFileName);

        /// <summary>
        /// Adds the nodes of a yaml file to a cluster.
        /// </summary>
        int CreateNodes(string yamlFileName);

        /// <summary>
        /// Removes a node from a cluster.
        /// </summary>
        int Delete(string clusterName, string node);

        /// <summary>
        /// Sets a config value of a cluster.
        /// </summary>
        int ChangeConfig(string clusterName, string key, string value);

        /// <summary>
        /// Turns audit logging of a cluster on or off.
        /// </summary>
        int ChangeAuditlog(string clusterName, bool auditlog);

        /// <summary>
        /// Changes the container runtime of a cluster, parallel nodes at a time.
        /// </summary>
        int ChangeRuntime(string clusterName, string runtime, int parallel);

        /// <summary>
        /// Installs an overlay network in a cluster, with the values of an optional parameter file.
        /// </summary>
        int InstallOverlay(string clusterName, string cni, string? parameterFile);

        /// <summary>
        /// Renews the certificates on the control planes of a cluster.
        /// </summary>
        int RenewCerts(string clusterName);

        /// <summary>
        /// Updates the loadbalancer or the registry on all nodes of a cluster, parallel nodes at a time.
        /// </summary>
        int Update(string clusterName, string? template, bool loadBalancer, bool registry, int parallel);

        /// <summary>
        /// Prints the kubernetes versions a cluster can be upgraded to.
        /// </summary>
        int UpgradePlan(string clusterName);

        /// <summary>
        /// Upgrades a cluster to a kubernetes version, parallel nodes at a time.
        /// </summary>
        int UpgradeApply(string clusterName, string version, int parallel);
    }
}
