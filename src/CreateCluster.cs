/*
 * Registers the cluster subcommand under create, with a required --file/-f path to a YAML
 * configuration and an optional --log/-l. The handler sets the log level first and then gives the
 * path unchanged to the library, whose integer result becomes the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This creates a kubernetes cluster according to a given yaml configuration file.
    /// </summary>
    internal class CreateCluster : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// Constructor of create cluster.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public CreateCluster(Lima.Lib.Interfaces.ILima limaLib)
        : base("cluster", "Create a cluster by using the configuration file.")
        {
            this.limaLib = limaLib;
            // The path is passed on as typed; no existence check or file reading happens in this
            // class.
            Option<string> fileOption = new Option<string>("--file", "Insert path of yaml file.")
            {
                IsRequired = true,
            };
            fileOption.AddAlias("-f");
            AddOption(fileOption);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((yamlFileName, logLevel) =>
            {
                return HandleCreateCluster(yamlFileName, logLevel);
            }, fileOption, logLevelOption);
        }

        /// <summary>
        /// SetLogLevel runs before CreateCluster so the chosen level is already set while the
        /// library works; an omitted --log arrives as null.
        /// </summary>
        private Task<int> HandleCreateCluster(string yamlFileName, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.CreateCluster(yamlFileName));
        }
    }
}
