using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the pull command of lima to pull packages from software hub.
    /// </summary>
    public class Pull : Command
    {
        /// <summary>
        /// This is the constructor of pull.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Pull(Lima.Lib.Interfaces.ILima limaLib)
        : base("pull", "Subcommand available: maintenance.")
        {
            // Maintenance is the only pull subcommand.
            AddCommand(new PullMaintenance(limaLib));
        }
    }
}
