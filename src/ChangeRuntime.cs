/*
 * Registers the runtime subcommand with a required --runtime/-r, one cluster name, an optional
 * integer --serial/-s and --log/-l. The handler sets the log level and hands cluster, runtime and
 * serial count to the library, whose integer result becomes the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This changes the container runtime of a given cluster.
    /// </summary>
    internal class ChangeRuntime : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of change runtime.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public ChangeRuntime(Lima.Lib.Interfaces.ILima limaLib)
        : base("runtime", "Change container runtime of the cluster.")
        {
            this.limaLib = limaLib;
            Option<string> runtimeOption = new("--runtime", "New runtime that replaces the old one.")
            {
                IsRequired = true,
            };
            runtimeOption.AddAlias("-r");
            AddOption(runtimeOption);

            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster (REQUIRED).",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);

            // SetDefaultValue(1) makes the parser supply 1 when --serial is omitted, unlike --log,
            // which arrives as null; no range check is made here, so 0 or negative values pass
            // through.
            Option<int> serialOption = new("--serial", "How many nodes in serial (default 1)")
            {
                IsRequired = false,
            };
            serialOption.SetDefaultValue(1);
            serialOption.AddAlias("-s");
            AddOption(serialOption);

            Option<string> logLevelOption = new("--log", "set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ]")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // The fourth bound symbol is serialOption, so the value of --serial reaches the
            // parameter named parallel; for example "-s 3" calls ChangeRuntime(cluster, runtime,
            // 3).
            this.SetHandler((clusterName, runtime, logLevel, serial) =>
            {
                return HandleChangeRuntime(clusterName, runtime, logLevel, serial);
            }, clusterArgument, runtimeOption, logLevelOption, serialOption);
        }

        private Task<int> HandleChangeRuntime(string clustername, string runtime, string logLevel = "Info", int parallel = 1)
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.ChangeRuntime(clustername, runtime, parallel));
        }
    }
}
