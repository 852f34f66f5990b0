using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the renew command of lima to renew certificates on the cluster.
    /// </summary>
    public class Renew : Command
    {
        /// <summary>
        /// This is the constructor of renew command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Renew(Lima.Lib.Interfaces.ILima limaLib)
        : base("renew", "Renew all certificates on control-plane node.")
        {
            // Cert is the only subcommand of renew.
            AddCommand(new RenewCert(limaLib));
        }
    }
}
