/*
 * Registers a "version" subcommand that applies an optional log level to the library, then calls
 * its Version method and hands back that integer result.
 */
using System.CommandLine;

using Kubeops.Lima.Lib.Interfaces;

namespace Kubeops.Lima.Cli;

public class Version : Command
{
    private ILima limaLib;
    public Version(ILima limaLib) : base("version", "The current version of LIMA.\n")
    {
        this.limaLib = limaLib;
        var logOption = new Option<string>("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].");
        logOption.AddAlias("-l");
        logOption.IsRequired = false;

        this.AddOption(logOption);

        this.SetHandler((logLevel) =>
        {
            return HandleVersion(logLevel);
        },
        logOption);
    }
    /// <summary>
    /// The "Info" default covers only direct calls; the handler always passes the parsed --log
    /// value.
    /// </summary>
    private Task<int> HandleVersion(string logLevel = "Info")
    {
        // The level is set first so that any logging inside Version follows it.
        limaLib.SetLogLevel(logLevel);
        return Task.FromResult(limaLib.Version());
    }
}
