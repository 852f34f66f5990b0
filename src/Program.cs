using System.CommandLine;
using System.Reflection;
using Kubeops.Lima.Lib;
using Kubeops.Lima.Lib.Interfaces;
using KubeOps.Commons.Interface.Logging;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This is the main program of the lima tool.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// This is the main entry point of the program.
        /// </summary>
        /// <param name="args">Arguments of the terminal.</param>
        /// <returns>Error code: 0 = successfull, 1 = some error occured.</returns>
        static async Task<int> Main(string[] args)
        {
            Program program = new Program();
            // The library starts at INFO. A --log value given on a command replaces that level
            // through SetLogLevel.
            return await program.Start(args, new LimaLib(LoggingLevel.INFO));
        }

        /// <summary>
        /// This construct dotnet console with all main commands.
        /// </summary>
        /// <param name="args">Arguments of the terminal.</param>
        /// <param name="limaLib">Interface of the library.</param>
        /// <returns>Task.</returns>
        internal Task<int> Start(string[] args, ILima limaLib)
        {
            // The banner and version text form the root description, so they appear at the top of
            // the help output.
            RootCommand rootCommand = new RootCommand()
            {
                Name = "lima",
                Description = $"    __    ______  ______                    \n" +
                              $"   / /   /  _/  |/  /   |                   \n" +
                              $"  / /    / // /|_/ / /| |                   \n" +
                              $" / /____/ // /  / / ___ |                   \n" +
                              $"/_____/___/_/  /_/_/  |_|                   \n" +
                              GetVersion + "\n" +
                              $"                                            \n" +
                              $"LIMA is a tool to manage a Kubernetes cluster"
            };

            // All top-level commands share this single library instance. The order of these calls
            // is the order in help.
            rootCommand.AddCommand(new Change(limaLib));
            rootCommand.AddCommand(new Create(limaLib));
            rootCommand.AddCommand(new Delete(limaLib));
            rootCommand.AddCommand(new Get(limaLib));
            rootCommand.AddCommand(new Install(limaLib));
            rootCommand.AddCommand(new Pull(limaLib));
            rootCommand.AddCommand(new Renew(limaLib));
            rootCommand.AddCommand(new Update(limaLib));
            rootCommand.AddCommand(new Upgrade(limaLib));
            rootCommand.AddCommand(new Version(limaLib));

            // The exit code from the selected handler becomes the return value of Main.
            return rootCommand.InvokeAsync(args);
        }

        /// <summary>
        /// Gets version of the library.
        /// </summary>
        public static string GetVersion
        {
            get
            {
                // Get the informational version attribute
                Assembly assembly = typeof(Program).Assembly;
                // This reads the informational version that is compiled into this assembly, not
                // the library's assembly.
                AssemblyInformationalVersionAttribute? attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                // The null-forgiving operator means a build without this attribute throws here,
                // which also breaks building the root command's description.
                return attribute!.InformationalVersion;
            }
        }
    }
}
