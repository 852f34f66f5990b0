/*
 * Registers the overlay subcommand under install: one cluster name, a required --cni/-c network
 * name, an optional --file/-f parameter file and --log/-l. The handler sets the log level and
 * passes cluster, network name and file path to the library, whose integer result is the exit
 * code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This installs an overlay network in an existing cluster.
    /// </summary>
    internal class InstallOverlay : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of installOverlay.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public InstallOverlay(Lima.Lib.Interfaces.ILima limaLib)
        : base("overlay", "Install overlay network with configurable parameters.")
        {
            this.limaLib = limaLib;
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster. (REQUIRED)",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);

            Option<string> cniOption = new Option<string>("--cni", "Name of the overlay network that will be applied in the cluster.")
            {
                IsRequired = true,
            };
            cniOption.AddAlias("-c");
            AddOption(cniOption);

            // The file is optional, so when it is omitted the parameterFile passed to the library
            // is null.
            Option<string> fileOption = new("--file", "configurable parameters for overlay network installation")
            {
                IsRequired = false,
            };
            fileOption.AddAlias("-f");
            AddOption(fileOption);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ]")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // Four symbols bind by position to four parameters, three of them strings; swapping
            // cniOption and fileOption would compile but send the wrong values.
            this.SetHandler((clusterName, cni, parameterFile, logLevel) =>
            {
                return HandleInstallOverlay(clusterName, cni, parameterFile, logLevel);
            }, clusterArgument, cniOption, fileOption, logLevelOption);
        }

        /// <summary>
        /// The CNI name is not checked against available packages here; it is passed through as
        /// typed.
        /// </summary>
        private Task<int> HandleInstallOverlay(string clusterName, string cni, string parameterFile, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.InstallOverlay(clusterName, cni, parameterFile));
        }
    }
}
