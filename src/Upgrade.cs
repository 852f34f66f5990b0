using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the upgrade command of lima to upgrade a cluster.
    /// </summary>
    public class Upgrade : Command
    {
        /// <summary>
        /// Constructor of upgrade.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public Upgrade(Lima.Lib.Interfaces.ILima limaLib)
        : base("upgrade", "Manage Kubernetes versions.")
        {
            // Apply changes the cluster, while plan only lists the versions that can be used.
            AddCommand(new UpgradeApply(limaLib));
            AddCommand(new UpgradePlan(limaLib));
        }
    }
}
