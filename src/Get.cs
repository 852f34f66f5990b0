using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the get command of lima to get all available packages.
    /// </summary>
    public class Get : Command
    {
        /// <summary>
        /// This is the constructor of get command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Get(Lima.Lib.Interfaces.ILima limaLib)
        : base("get", "subcommand available: maintenance, overlay")
        {
            // Both subcommands list packages, filtered by a different package type.
            AddCommand(new GetMaintenance(limaLib));
            AddCommand(new GetOverlay(limaLib));
        }
    }
}
