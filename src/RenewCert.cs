/*
 * Registers the cert subcommand under renew, taking one cluster name and an optional --log/-l. The
 * handler sets the log level and asks the library to renew the certificates for that cluster,
 * returning its integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This renews all Kubernetes certificates on the control plane(s) of the cluster.
    /// </summary>
    internal class RenewCert : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of renewCert.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public RenewCert(Lima.Lib.Interfaces.ILima limaLib)
        : base("cert", "Renew all certificares on control-plane node.")
        {
            this.limaLib = limaLib;
            // Arity 1..1 makes the parser reject a call without a cluster name, so the handler
            // always receives exactly one.
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((clustername, logLevel) =>
            {
                return HandleRenewCert(clustername, logLevel);
            }, clusterArgument, logLevelOption);
        }

        /// <summary>
        /// Only the cluster name reaches RenewCerts; the log level is applied beforehand and is not
        /// passed on.
        /// </summary>
        private Task<int> HandleRenewCert(string clustername, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.RenewCerts(clustername));
        }
    }
}
