/*
 * Registers the plan subcommand under upgrade, taking one cluster name and an optional --log/-l.
 * The handler sets the log level and asks the library for the upgrade plan of that cluster,
 * returning the library's integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This gets all available versions for a cluster upgrade.
    /// </summary>
    internal class UpgradePlan : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// Constructor of upgrade plan command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public UpgradePlan(Lima.Lib.Interfaces.ILima limaLib)
        : base("plan", "Get all versions available for an upgrade.")
        {
            this.limaLib = limaLib;
            // Arity 1..1 means exactly one positional value; a missing or extra cluster name fails
            // parsing before the handler runs.
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster (REQUIRED).",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((clusterName, logLevel) =>
            {
                return HandleUpgradePlan(clusterName, logLevel);
            }, clusterArgument, logLevelOption);
        }

        /// <summary>
        /// Only the cluster name is forwarded; unlike apply, this command takes no --serial.
        /// </summary>
        private Task<int> HandleUpgradePlan(string clusterName, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.UpgradePlan(clusterName));
        }
    }
}
