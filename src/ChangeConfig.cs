/*
 * Registers the config subcommand, which takes a cluster name, required --key and --value strings
 * and an optional --log/-l. The handler sets the log level, checks the key against a fixed
 * allow-list and only then passes cluster, key and value to the library, so a rejected key never
 * reaches the library. The exit code is either the library's result or 1.
 */
using System.Collections.Generic;
using System.CommandLine;

namespace Kubeops.Lima.Cli
{
    /// <summary>
    /// This changes a specific config key to a given value. This is used to immediately configure clusters.
    /// </summary>
    internal class ChangeConfig : Command
    {
        private Lima.Lib.Interfaces.ILima limaLib;

        /// <summary>
        /// This is the constructor of change command.
        /// </summary>
        /// <param name="limaLib">Interface of the library.</param>
        public ChangeConfig(Lima.Lib.Interfaces.ILima limaLib)
        : base("config", "Change config values in clusterStorage.")
        {
            this.limaLib = limaLib;
            Argument<string> clusterArgument = new("clustername")
            {
                Name = "clustername",
                Description = "Name of the cluster",
                Arity = new ArgumentArity(1, 1)
            };

            AddArgument(clusterArgument);

            // The key list in this help text is kept separately from validKeys in the handler, so
            // both need the same edit when a key is added or removed.
            Option<string> keyOption = new("--key", "Select the key to change. Available keys: ansible_become_pass, apiEndpointIP, apiEndpointPort, " +
                "debug, firewall, ignoreFirewallError, logLevel, masterHost, masterPassword, masterUser, registry, sudo, systemCpu, systemMemory, useInsecureRegistry, " +
                "weavePassword")
            {
                IsRequired = true,
            };
            AddOption(keyOption);

            // The value is taken as a raw string with no check against the chosen key here, so
            // "apiEndpointPort" with "abc" still goes to the library.
            Option<string> valueOption = new("--value", "The value for the given key to change.")
            {
                IsRequired = true,
            };
            AddOption(valueOption);

            Option<string> logLevelOption = new("--log", "Set log-level for default channel [ Error | Warning| Info | Debug1 | Debug2 | Debug3 ].")
            {
                IsRequired = false,
            };
            logLevelOption.AddAlias("-l");
            AddOption(logLevelOption);

            this.SetHandler((clusterName, key, value, logLevel) =>
            {
                return HandleChangeConfig(clusterName, key, value, logLevel);
            }, clusterArgument, keyOption, valueOption, logLevelOption);
        }

        private Task<int> HandleChangeConfig(string clusterName, string key, string value, string logLevel = "Info")
        {
            limaLib.SetLogLevel(logLevel);

            // The list is rebuilt on each call; Contains compares ordinally and case-sensitively,
            // so "logLevel" is accepted while "LogLevel" or "loglevel" is rejected.
            List<string> validKeys = new List<string>
            {
                "ansible_become_pass",
                "apiEndpointIP",
                "apiEndpointPort",
                "debug",
                "firewall",
                "ignoreFirewallError",
                "logLevel",
                "masterHost",
                "masterPassword",
                "masterUser",
                "registry",
                "sudo",
                "systemCpu",
                "systemMemory",
                "useInsecureRegistry",
                "weavePassword"
            };
            
            int result;
            if (validKeys.Contains(key))
            {
                result = limaLib.ChangeConfig(clusterName, key, value);
            }
            else
            {
                // The message goes to standard output rather than through the library, and the 1
                // set next becomes the process exit code.
                Console.WriteLine($"Error: Unknown parameter {key}.");
                result = 1;
            }

            return Task.FromResult(result);
        }
    }
}
