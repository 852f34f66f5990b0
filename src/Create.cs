using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the create command of lima to give created nodes or cluster to the cluster.
    /// </summary>
    public class Create : Command
    {
        /// <summary>
        /// Constructor of create.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Create(Lima.Lib.Interfaces.ILima limaLib)
        : base("create", "Use the create command to create a cluster or add nodes to an existing cluster\n" +
        "by using the related configuration yaml file.\n" + "Example: lima create cluster -f<yaml file>")
        {
            // Each subcommand takes the same library instance and reads its own YAML file.
            AddCommand(new CreateCluster(limaLib));
            AddCommand(new CreateNodes(limaLib));
        }
    }
}
