/*
 * Registers the apply subcommand under upgrade: one cluster name, a required --version/-v, an
 * optional integer --serial/-s and --log/-l. The handler sets the log level and passes cluster,
 * version and serial count to the library, whose integer result is the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This upgrades a cluster to a given target version.
    /// </summary>
    internal class UpgradeApply : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// Constructor of upgrade apply command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public UpgradeApply(Lima.Lib.Interfaces.ILima limaLib)
        : base("apply", "Upgrade a cluster to a given kubernetes version.")
        {
            this.limaLib = limaLib;
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster (REQUIRED).",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);

            // The version is a plain string with no format check here; whatever follows -v is
            // passed to the library.
            Option<string> versionOption = new Option<string>("--version", "kubernetes version")
            {
                IsRequired = true,
            };
            versionOption.AddAlias("-v");
            AddOption(versionOption);

            Option<int> serialOption = new("--serial", "How many nodes should be in serial (default 1).")
            {
                IsRequired = false,
            };
            // An omitted --serial reaches the library as 1, matching the help text.
            serialOption.SetDefaultValue(1);
            serialOption.AddAlias("-s");
            AddOption(serialOption);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // Bound order is cluster, version, log, serial; for example "upgrade apply c1 -v 1.2
            // -s 2" reaches UpgradeApply("c1", "1.2", 2).
            this.SetHandler((clusterName, version, logLevel, serial) =>
            {
                return HandleUpgradeApply(clusterName, version, logLevel, serial);
            }, clusterArgument, versionOption, logLevelOption, serialOption);
        }

        private Task<int> HandleUpgradeApply(string clusterName, string version, string logLevel = "Info", int parallel = 1)
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.UpgradeApply(clusterName, version, parallel));
        }
    }
}
