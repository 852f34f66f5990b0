/*
 * Registers the maintenance subcommand under pull, taking one or more package names and an
 * optional --log/-l. The handler sets the log level and passes the whole name array to the library
 * in one call, returning its integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This downloads maintenance packages.
    /// </summary>
    internal class PullMaintenance : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of pull.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public PullMaintenance(Lima.Lib.Interfaces.ILima limaLib)
        : base("maintenance", "Download any available maintenance package from our software hub.")
        {
            this.limaLib = limaLib;
            // OneOrMore makes parsing fail when no package name is given and collects every
            // remaining positional token, so "pull maintenance a b" yields ["a", "b"].
            Argument<string[]> packageArgument = new("package")
            {
                Name = "package",
                Description = "Name of the package",
                Arity = ArgumentArity.OneOrMore
            };
            AddArgument(packageArgument);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((packageList, logLevel) =>
            {
                return HandlePullMaintenance(packageList, logLevel);
            }, packageArgument, logLevelOption);
        }

        /// <summary>
        /// The array is forwarded as parsed, with duplicate names passed on as given.
        /// </summary>
        private Task<int> HandlePullMaintenance(string[] packageList, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.PullMaintenance(packageList));
        }
    }
}
