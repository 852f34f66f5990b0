/*
 * Registers the maintenance subcommand under get, with only an optional --log/-l. The handler sets
 * the log level and asks the library to list packages of the maintenance type, returning the
 * library's integer result as the exit code.
 */
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This gets all the available maintenance packages.
    /// </summary>
    internal class GetMaintenance : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of get command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public GetMaintenance(Lima.Lib.Interfaces.ILima limaLib)
        : base("maintenance", "Get all available maintenance packages.")
        {
            this.limaLib = limaLib;
            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((logLevel) =>
            {
                return HandleGetMaintenance(logLevel);
            }, logLevelOption);
        }

        /// <summary>
        /// The package type constant is the only thing that separates this command from the overlay
        /// listing, which calls the same GetPackages.
        /// </summary>
        private Task<int> HandleGetMaintenance(string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            return Task.FromResult(limaLib.GetPackages(Lima.Lib.PackageType.PACKAGE_MAINTENANCE));
        }
    }
}
