using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This gets all the available overlay network packages.
    /// </summary>
    internal class GetOverlay : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of get command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public GetOverlay(Lima.Lib.Interfaces.ILima limaLib)
        : base("overlay", "Get all available overlay network packages.")
        {
            this.limaLib = limaLib;
            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            // The log option is the only bound symbol.
            this.SetHandler((logLevel) =>
            {
                return HandleGetOverlay(logLevel);
            }, logLevelOption);
        }

        private Task<int> HandleGetOverlay(string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);
            // The overlay listing uses the PACKAGE_CNIMETALLB type, so it is separate from the
            // maintenance listing.
            return Task.FromResult(limaLib.GetPackages(Lima.Lib.PackageType.PACKAGE_CNIMETALLB));
        }
    }
}
