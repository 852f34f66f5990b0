/*
 * Registers the auditlog subcommand, which parses a cluster name, a required boolean --auditing/-a
 * and an optional --log/-l. Its handler sets the library log level and then asks the library to
 * switch audit logging for that cluster. The library's integer result becomes the command's exit
 * code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This changes the auditlog entry in the configfile of a given cluster.
    /// </summary>
    internal class ChangeAuditlog : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of change auditlog.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public ChangeAuditlog(Lima.Lib.Interfaces.ILima limaLib)
        : base("auditlog", "Turn audit logging of a specific cluster on or off")
        {
            this.limaLib = limaLib;
            // Arity 1..1 makes the parser reject a call with no cluster name or with two names
            // before the handler runs.
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster",
                Arity = new ArgumentArity(1, 1)
            };
            AddArgument(clusterArgument);
            Option<bool> auditlogOption = new("--auditing", "true/false turns audit logging on or off (default \"true\")")
            {
                IsRequired = true
            };
            auditlogOption.AddAlias("-a");
            AddOption(auditlogOption);

            Option<string> logLevelOption = new("--log", "set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ]")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // Symbols bind to lambda parameters by position, so the list order (cluster, log,
            // auditing) must match the parameter order.
            this.SetHandler((clustername, logLevel, auditlog) =>
            {
                return HandleChangeAuditlog(clustername, logLevel, auditlog);
            }, clusterArgument, logLevelOption, auditlogOption);
        }

        /// <summary>
        /// Through the handler every value is always supplied, so these defaults matter only for
        /// direct calls; an omitted --log arrives as null.
        /// </summary>
        private Task<int> HandleChangeAuditlog(string clustername, string logLevel = "Info", bool auditlog = true)
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.ChangeAuditlog(clustername, auditlog));
        }
    }
}
