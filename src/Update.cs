/*
 * Registers the top-level update command: one cluster name, boolean flags --loadbalancer/-b and
 * --registry/-r, an optional --template/-t string, an integer --serial/-s and --log/-l. The
 * handler sets the log level and hands everything but the log level to the library's Update in one
 * call, returning its integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the update command of lima to update a cluster.
    /// </summary>
    public class Update : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// Constructor of update.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Update(Lima.Lib.Interfaces.ILima limaLib)
        : base("update", "Update non-kubernetes software of a cluster.")
        {
            this.limaLib = limaLib;
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster (REQUIRED).",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);

            // A boolean option given as a bare flag means true; when omitted it arrives as false.
            Option<bool> loadBalancerOption = new("--loadbalancer", "Apply loadbalancer to all nodes in the cluster.")
            {
                IsRequired = false,
            };
            loadBalancerOption.AddAlias("-b");
            AddOption(loadBalancerOption);

            Option<bool> registryOption = new("--registry", "Add a new registry.")
            {
                IsRequired = false,
            };
            registryOption.AddAlias("-r");
            AddOption(registryOption);

            // When --template is omitted, the handler passes null as the template.
            Option<string> templateOption = new("--template", "Add a custom loadbalancer template.")
            {
                IsRequired = false,
            };
            templateOption.AddAlias("-t");
            AddOption(templateOption);

            Option<int> serialOption = new("--serial", "How many nodes should be in serial (default 1)")
            {
                IsRequired = false,
            };
            // With this default, omitting --serial yields 1 rather than 0.
            serialOption.SetDefaultValue(1);
            serialOption.AddAlias("-s");
            AddOption(serialOption);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };

            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // The six symbols bind by position: cluster, template, loadbalancer, registry, log,
            // serial; for example "update c1 -b -s 2" calls Update("c1", null, true, false, 2).
            this.SetHandler((clusterName, template, loadBalancer, registry, logLevel, parallel) =>
            {
                return HandleUpdate(clusterName, template, loadBalancer, registry, logLevel, parallel);
            }, clusterArgument, templateOption, loadBalancerOption, registryOption, logLevelOption, serialOption);
        }

        /// <summary>
        /// The serial value arrives as parallel and is the last argument to the library.
        /// </summary>
        private Task<int> HandleUpdate(string clusterName, string template, bool loadBalancer, bool registry, string logLevel = "Info", int parallel = 1)
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.Update(clusterName, template, loadBalancer, registry, parallel));
        }
    }
}
