using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the install command of lima to install the overlay network package in the cluster.
    /// </summary>
    public class Install : Command
    {
        /// <summary>
        /// Constructor of install.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Install(Lima.Lib.Interfaces.ILima limaLib)
        : base("install", "Install overlay network.")
        {
            // Overlay is the only subcommand of install.
            AddCommand(new InstallOverlay(limaLib));
        }
    }
}
