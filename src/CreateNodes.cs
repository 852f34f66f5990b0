/*
 * Registers the nodes subcommand under create, built like the cluster subcommand with a required
 * --file/-f YAML path and an optional --log/-l. The handler sets the log level and passes the path
 * to the library's CreateNodes, returning its integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This command adds nodes to a cluster according to a given yaml configuration file.
    /// </summary>
    internal class CreateNodes : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// Constructor of create command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public CreateNodes(Lima.Lib.Interfaces.ILima limaLib)
        : base("nodes", "Add nodes by using the configuration file.")
        {
            this.limaLib = limaLib;
            Option<string> fileOption = new Option<string>("--file", "Insert path of yaml file.")
            {
                IsRequired = true,
            };
            fileOption.AddAlias("-f");
            AddOption(fileOption);

            Option<string> logLevelOption = new("--log", "set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ]")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // The bound order (file, log) must match the lambda parameters; both are strings, so a
            // swap would still compile and send the wrong values.
            this.SetHandler((yamlFileName, logLevel) =>
            {
                return HandleCreateNodes(yamlFileName, logLevel);
            }, fileOption, logLevelOption);
        }

        private Task<int> HandleCreateNodes(string yamlFileName, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.CreateNodes(yamlFileName));
        }
    }
}
