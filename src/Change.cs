using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the change command of lima to change configs of the cluster after initializing.
    /// </summary>
    public class Change : Command
    {
        /// <summary>
        /// Constructor of change.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Change(Lima.Lib.Interfaces.ILima limaLib)
        : base("change", "Change the config values in the clusterStorage.yaml of your cluster.\n" +
        "WARNING: be sure that you know what you are doing before you change your cluster configurations.")
        {
            // Subcommand order here sets the order in which they appear in the help output of
            // "change".
            AddCommand(new ChangeAuditlog(limaLib));
            AddCommand(new ChangeConfig(limaLib));
            AddCommand(new ChangeRuntime(limaLib));
        }
    }
}
