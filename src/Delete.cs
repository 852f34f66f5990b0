/*
 * Registers the top-level delete command, which needs one cluster name and a required --node/-n
 * and accepts --log/-l. The handler sets the log level and asks the library to remove that node
 * from the cluster, returning the library's integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the delete command of lima to delete a single node.
    /// </summary>
    public class Delete : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// Constructor of delete.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Delete(Lima.Lib.Interfaces.ILima limaLib)
        : base("delete", "Use the delete command to remove a specific node from the cluster.")
        {
            this.limaLib = limaLib;
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster",
                Arity = new ArgumentArity(1, 1)
            };

            Option<string> nodeOption = new("--node", "Remove a node from a cluster.")
            {
                IsRequired = true,
            };
            nodeOption.AddAlias("-n");

            // The cluster name is the only positional value, while the node and log options may
            // appear anywhere on the command line.
            AddArgument(clusterArgument);
            AddOption(nodeOption);

            Option<string> logLevelOption = new("--log", "set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ]")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((clusterName, node, logLevel) =>
            {
                return HandleDelete(clusterName, node, logLevel);
            }, clusterArgument, nodeOption, logLevelOption);
        }

        /// <summary>
        /// Cluster and node names are passed unchanged as plain strings; an omitted --log reaches
        /// SetLogLevel as null.
        /// </summary>
        private Task<int> HandleDelete(string clusterName, string node, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.Delete(clusterName, node));
        }
    }
}
