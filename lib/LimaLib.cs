/*
 * Carries out lima's commands: each public method wraps its job in Run, which turns any exception,
 * a failed Require included, into one "Error: ..." line and exit code 1. A cluster job loads
 * LIMA_HOME/<cluster>/clusterStorage.yaml, checks its input, runs a playbook through
 * ansible-playbook with the cluster's config as extra variables, and saves the storage only
 * afterwards, so a refused or failed job leaves the file as it was. Package lists come from
 * packages.yaml at LIMA_HUB, and pulled packages sit under LIMA_HOME/packages/<name>/<version>,
 * where cluster creation and upgrades look for the kubernetes package.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.Json;
using Kubeops.Lima.Lib.Interfaces;
using KubeOps.Commons.Interface.Logging;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Kubeops.Lima.Lib
{
    /// <summary>
    /// The library behind lima's commands: it keeps each cluster's storage under LIMA_HOME, runs playbooks on the
    /// cluster's machines through ansible-playbook and reads the software hub at LIMA_HUB.
    /// </summary>
    public class LimaLib : ILima
    {
        // Config keys that take only true or false.
        private static readonly string[] boolKeys = { "debug", "ignoreFirewallError", "sudo", "useInsecureRegistry" };
        private static readonly string[] runtimes = { "crio", "containerd", "docker" };
        private static readonly HttpClient httpClient = new();
        /// <summary>
        /// camelCase maps YAML keys such as clusterName, masters and workers onto the properties of
        /// ClusterStorage and NodesFile.
        /// </summary>
        private static readonly IDeserializer deserializer = new DeserializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance).Build();
        private static readonly ISerializer serializer = new SerializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance).Build();

        private LoggingLevel logLevel;

        /// <summary>
        /// Constructor of the library.
        /// </summary>
        /// <param name="logLevel">Level the library logs at until SetLogLevel changes it.</param>
        public LimaLib(LoggingLevel logLevel)
        {
            this.logLevel = logLevel;
        }

        /// <summary>
        /// Folder of lima's state, read on each use so that a changed LIMA_HOME applies at once.
        /// </summary>
        private static string Home => Environment.GetEnvironmentVariable("LIMA_HOME") ?? "/var/lima";

        /// <inheritdoc/>
        public void SetLogLevel(string? logLevel)
        {
            // An absent --log binds null, which keeps the level the library was started with.
            if (logLevel == null)
            {
                return;
            }
            // Only the names count: Enum.TryParse would also take a number.
            string? name = Enum.GetNames<LoggingLevel>().FirstOrDefault(n => n.Equals(logLevel, StringComparison.OrdinalIgnoreCase));
            // An unknown name such as "verbose" only warns and keeps the level, while "debug1"
            // matches DEBUG1; the warning shows unless the current level is ERROR.
            if (name == null)
            {
                Log(LoggingLevel.WARNING, $"Warning: unknown log level {logLevel}, the level stays {this.logLevel}.");
                return;
            }
            this.logLevel = Enum.Parse<LoggingLevel>(name);
        }

        /// <inheritdoc/>
        public int Version()
        {
            Console.WriteLine(typeof(LimaLib).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion);
            return 0;
        }

        /// <inheritdoc/>
        public int GetPackages(PackageType packageType) => Run(() =>
        {
            HubPackages(packageType).ForEach(Console.WriteLine);
        });

        /// <inheritdoc/>
        public int PullMaintenance(string[] packageList) => Run(() =>
        {
            // Hub entries as name:version; a requested package must match one exactly, so a
            // package of another type or an unknown version is refused.
            List<string> available = HubPackages(PackageType.PACKAGE_MAINTENANCE);
            // Every package is checked before the first download, so a call with an unknown one pulls nothing.
            string? unknown = packageList.FirstOrDefault(package => !available.Contains(package));
            Require(unknown == null, $"{unknown} is not a maintenance package on the software hub.");
            foreach (string package in packageList)
            {
                // Each entry matched a hub name:version, so the split gives both parts:
                // "crio:1.25.0" is fetched from LIMA_HUB/crio/1.25.0 and written to
                // LIMA_HOME/packages/crio/1.25.0.
                string[] nameVersion = package.Split(':');
                string path = PackagePath(nameVersion[0], nameVersion[1]);
                // The whole file is read into memory; a download that throws ends the job with the
                // packages before it already written.
                byte[] content = httpClient.GetByteArrayAsync(Hub($"{nameVersion[0]}/{nameVersion[1]}")).GetAwaiter().GetResult();
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, content);
                Log(LoggingLevel.INFO, $"Pulled {package} to {path}.");
            }
        });

        /// <inheritdoc/>
        public int CreateCluster(string yamlFileName) => Run(() =>
        {
            // The file is read as a flat map of text, so "sudo: true" is stored as "true"; an
            // empty file yields an empty map, which fails the key check.
            Dictionary<string, string> config = deserializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(yamlFileName)) ?? new();
            foreach (string key in new[] { "clusterName", "masterHost", "masterUser", "kubernetesVersion" })
            {
                Require(!string.IsNullOrEmpty(config.GetValueOrDefault(key)), $"{key} is missing in {yamlFileName}.");
            }
            // An existing storage file means the name is taken; checked before any playbook runs.
            Require(!File.Exists(StoragePath(config["clusterName"])), $"cluster {config["clusterName"]} exists already.");
            RequirePulled(config["kubernetesVersion"]);
            // All keys of the file become the config; the initializer adds masterHost to the list
            // the property already holds, so the cluster starts with one master.
            ClusterStorage storage = new() { Config = config, Masters = { config["masterHost"] } };
            // Runs only on the master; Save follows it, so a failed run leaves no storage and the
            // name stays free.
            RunPlaybook("createCluster", storage.Masters, storage);
            Save(storage);
            Log(LoggingLevel.INFO, $"Created cluster {config["clusterName"]}.");
        });

        /// <inheritdoc/>
        public int CreateNodes(string yamlFileName) => Run(() =>
        {
            // Keys missing from the file keep their defaults, an empty name and empty lists, and
            // an empty file gives a blank NodesFile.
            NodesFile nodes = deserializer.Deserialize<NodesFile>(File.ReadAllText(yamlFileName)) ?? new();
            Require(nodes.ClusterName != "", $"clusterName is missing in {yamlFileName}.");
            ClusterStorage storage = Load(nodes.ClusterName);
            List<string> hosts = nodes.Masters.Concat(nodes.Workers).ToList();
            // One host already in the cluster refuses the whole call: with w1 a node, workers [w3,
            // w1] names w1 and joins neither.
            string? known = hosts.FirstOrDefault(host => storage.Nodes().Contains(host));
            Require(known == null, $"{known} is already a node of cluster {nodes.ClusterName}.");
            // One run over all new hosts, masters first; the role lists go along as the masters
            // and workers variables.
            RunPlaybook("joinNodes", hosts, storage, new() { ["masters"] = nodes.Masters, ["workers"] = nodes.Workers });
            storage.Masters.AddRange(nodes.Masters);
            storage.Workers.AddRange(nodes.Workers);
            Save(storage);
            Log(LoggingLevel.INFO, $"Added {string.Join(", ", hosts)} to cluster {nodes.ClusterName}.");
        });

        /// <inheritdoc/>
        public int Delete(string clusterName, string node) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            Require(storage.Nodes().Contains(node), $"{node} is not a node of cluster {clusterName}.");
            RunPlaybook("deleteNode", new[] { node }, storage);
            // Removing from both lists drops the node whatever its role; Remove on a list without
            // it changes nothing.
            storage.Masters.Remove(node);
            storage.Workers.Remove(node);
            Save(storage);
            Log(LoggingLevel.INFO, $"Removed {node} from cluster {clusterName}.");
        });

        /// <inheritdoc/>
        public int ChangeConfig(string clusterName, string key, string value) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            // Keys in boolKeys take exactly "true" or "false": "maybe" or "True" is refused, and
            // any other key passes this check.
            Require(!boolKeys.Contains(key) || value is "true" or "false", $"{key} takes only true or false, not {value}.");
            // IPEndPoint.MinPort is 0 and MaxPort 65535, so a port runs from 1 to 65535: "6443"
            // passes, "70000" and text fail.
            Require(key != "apiEndpointPort" || (int.TryParse(value, out int port) && port is > IPEndPoint.MinPort and <= IPEndPoint.MaxPort),
                $"apiEndpointPort takes only a port number, not {value}.");
            Store(storage, key, value);
        });

        /// <inheritdoc/>
        public int ChangeAuditlog(string clusterName, bool auditlog) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            string value = auditlog ? "true" : "false";
            // Runs on the masters only, with auditLog over the stored value.
            RunPlaybook("changeAuditlog", storage.Masters, storage, new() { ["auditLog"] = value });
            Store(storage, "auditLog", value);
        });

        /// <inheritdoc/>
        public int ChangeRuntime(string clusterName, string runtime, int parallel) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            Require(runtimes.Contains(runtime), $"{runtime} is not a container runtime: take crio, containerd or docker.");
            // If a later group fails, the earlier groups have already run and the stored runtime
            // stays the old one.
            RunInGroups("changeRuntime", storage, parallel, new() { ["containerRuntime"] = runtime });
            Store(storage, "containerRuntime", runtime);
        });

        /// <inheritdoc/>
        public int InstallOverlay(string clusterName, string cni, string? parameterFile) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            // Matches on the package name only: "calico" finds "calico:3.24.1", whatever the
            // version.
            Require(HubPackages(PackageType.PACKAGE_CNIMETALLB).Any(package => package.Split(':')[0] == cni),
                $"{cni} is not an overlay network package on the software hub.");
            Dictionary<string, object> values = new();
            if (parameterFile != null)
            {
                // The parameter file is read as a flat map of text and each key becomes a playbook
                // variable.
                foreach (KeyValuePair<string, string> entry in deserializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(parameterFile)) ?? new())
                {
                    values[entry.Key] = entry.Value;
                }
            }
            // Set after the file's values, so a pluginNetwork key in the file is overridden by
            // cni.
            values["pluginNetwork"] = cni;
            // Runs on masterHost from the config alone, not on every master.
            RunPlaybook("installOverlay", new[] { storage.Config["masterHost"] }, storage, values);
            Store(storage, "pluginNetwork", cni);
        });

        /// <inheritdoc/>
        public int RenewCerts(string clusterName) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            // Runs on every master; nothing is stored, so the storage is not saved.
            RunPlaybook("renewCerts", storage.Masters, storage);
            Log(LoggingLevel.INFO, $"Renewed the certificates of cluster {clusterName}.");
        });

        /// <inheritdoc/>
        public int Update(string clusterName, string? template, bool loadBalancer, bool registry, int parallel) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            Require(loadBalancer || registry, "nothing to update: give --loadbalancer, --registry or both.");
            // A template counts only for the loadbalancer update and, when given, must exist.
            Require(!loadBalancer || template == null || File.Exists(template), $"template {template} does not exist.");
            // The registry update needs a registry key in the config, set through ChangeConfig.
            Require(!registry || !string.IsNullOrEmpty(storage.Config.GetValueOrDefault("registry")),
                $"cluster {clusterName} has no registry: set one with lima change config {clusterName} --key registry --value <registry>.");
            if (loadBalancer)
            {
                // A full path keeps the template's value independent of lima's working directory.
                RunInGroups("updateLoadbalancer", storage, parallel, template == null ? null : new() { ["template"] = Path.GetFullPath(template) });
            }
            // With both flags, the registry runs after the loadbalancer has gone through all
            // groups, and only if that succeeded.
            if (registry)
            {
                RunInGroups("updateRegistry", storage, parallel);
            }
        });

        /// <inheritdoc/>
        public int UpgradePlan(string clusterName) => Run(() =>
        {
            // System.Version needs two to four numeric parts, so "1.24.8" parses; another form
            // throws and becomes the error line.
            System.Version current = System.Version.Parse(Load(clusterName).Config["kubernetesVersion"]);
            // Keeps newer kubernetes entries, oldest first: at 1.24.8, with 1.24.8, 1.25.4 and
            // 1.26.1 on the hub, it prints 1.25.4 and 1.26.1.
            List<System.Version> newer = HubPackages(PackageType.PACKAGE_MAINTENANCE)
                .Where(package => package.StartsWith("kubernetes:"))
                .Select(package => System.Version.Parse(package.Split(':')[1]))
                .Where(version => version > current).Order().ToList();
            if (newer.Count == 0)
            {
                Console.WriteLine($"There is no kubernetes version newer than {current} for cluster {clusterName}.");
            }
            newer.ForEach(Console.WriteLine);
        });

        /// <inheritdoc/>
        public int UpgradeApply(string clusterName, string version, int parallel) => Run(() =>
        {
            ClusterStorage storage = Load(clusterName);
            string current = storage.Config["kubernetesVersion"];
            // Only a strictly newer version passes: the cluster's own version or an older one is
            // refused.
            Require(System.Version.Parse(version) > System.Version.Parse(current), $"{version} is not newer than {current}, the version of cluster {clusterName}.");
            RequirePulled(version);
            // kubernetesVersion goes over the stored value, group by group; the new version is
            // stored only after every group succeeded.
            RunInGroups("upgrade", storage, parallel, new() { ["kubernetesVersion"] = version });
            Store(storage, "kubernetesVersion", version);
        });

        /// <summary>
        /// Runs a job; whatever goes wrong becomes one error line and exit code 1.
        /// </summary>
        private static int Run(Action job)
        {
            try
            {
                job();
                return 0;
            }
            catch (Exception exception)
            {
                // Only the message is printed, and it shows at any log level since it skips Log.
                Console.WriteLine($"Error: {exception.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Stops the job with an error when the condition does not hold.
        /// </summary>
        private static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Writes a message when its level is at or below the current one; errors go through Run and always show.
        /// </summary>
        private void Log(LoggingLevel level, string message)
        {
            // Lower values mean fewer messages: at INFO (2), WARNING (1) shows and DEBUG1 (3) does
            // not.
            if (level <= logLevel)
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Address of a file on the software hub.
        /// </summary>
        private static string Hub(string path)
        {
            // Read on each call, so a changed LIMA_HUB applies at once; an empty value counts as
            // unset.
            string? hub = Environment.GetEnvironmentVariable("LIMA_HUB");
            Require(!string.IsNullOrEmpty(hub), "LIMA_HUB is not set, so the software hub can't be reached.");
            return $"{hub!.TrimEnd('/')}/{path}";
        }

        /// <summary>
        /// The hub's packages of a type, each as name:version.
        /// </summary>
        private static List<string> HubPackages(PackageType packageType)
        {
            string yaml = httpClient.GetStringAsync(Hub("packages.yaml")).GetAwaiter().GetResult();
            // Each entry needs type, name and version keys, else the job fails; type is compared
            // with the enum's name, such as "PACKAGE_MAINTENANCE".
            return deserializer.Deserialize<List<Dictionary<string, string>>>(yaml)
                .Where(package => package["type"] == packageType.ToString())
                .Select(package => $"{package["name"]}:{package["version"]}").ToList();
        }

        private static string PackagePath(string name, string version) => Path.Combine(Home, "packages", name, version);

        private static void RequirePulled(string kubernetesVersion)
        {
            Require(File.Exists(PackagePath("kubernetes", kubernetesVersion)),
                $"kubernetes:{kubernetesVersion} is not pulled: run lima pull maintenance kubernetes:{kubernetesVersion} first.");
        }

        private static string StoragePath(string clusterName) => Path.Combine(Home, clusterName, "clusterStorage.yaml");

        /// <summary>
        /// Reads a cluster's storage; a cluster without one is an error.
        /// </summary>
        private static ClusterStorage Load(string clusterName)
        {
            Require(File.Exists(StoragePath(clusterName)), $"cluster {clusterName} does not exist.");
            return deserializer.Deserialize<ClusterStorage>(File.ReadAllText(StoragePath(clusterName)));
        }

        /// <summary>
        /// Writes a cluster's storage. Jobs call it last, so that a job that fails leaves the storage as it was.
        /// </summary>
        private static void Save(ClusterStorage storage)
        {
            // The clusterName key of the config picks the folder, which is created on the first
            // save.
            string path = StoragePath(storage.Config["clusterName"]);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, serializer.Serialize(storage));
        }

        /// <summary>
        /// Sets a config key, saves at once and logs the change; jobs call it after their playbooks
        /// succeeded.
        /// </summary>
        private void Store(ClusterStorage storage, string key, string value)
        {
            storage.Config[key] = value;
            Save(storage);
            Log(LoggingLevel.INFO, $"Set {key} of cluster {storage.Config["clusterName"]} to {value}.");
        }

        /// <summary>
        /// Runs the nodes of a cluster, masters first, in groups of parallel, one playbook run a group.
        /// </summary>
        private void RunInGroups(string playbook, ClusterStorage storage, int parallel, Dictionary<string, object>? values = null)
        {
            // A serial below 1 counts as one node at a time.
            foreach (string[] group in storage.Nodes().Chunk(Math.Max(1, parallel)))
            {
                // Nodes lists masters first, so m1, m2, w1, w2, w3 with parallel 2 run as [m1,
                // m2], [w1, w2], [w3]; the first failure stops the rest.
                RunPlaybook(playbook, group, storage, values);
            }
        }

        /// <summary>
        /// Runs a playbook from LIMA_HOME/playbooks on the hosts, with the cluster's config and the call's own values over it.
        /// </summary>
        private void RunPlaybook(string playbook, IEnumerable<string> hosts, ClusterStorage storage, Dictionary<string, object>? values = null)
        {
            // Starts from a copy of the config, typed object so that the call's values can add
            // lists.
            Dictionary<string, object?> variables = storage.Config.ToDictionary(entry => entry.Key, entry => (object?)entry.Value);
            foreach (KeyValuePair<string, object> value in values ?? new())
            {
                // A call's value replaces a config key of the same name.
                variables[value.Key] = value.Value;
            }
            ProcessStartInfo startInfo = new("ansible-playbook") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The trailing comma makes ansible read the hosts as an inline list even for one host;
            // the variables go as one JSON string.
            foreach (string argument in new[] { "-i", string.Join(",", hosts) + ",", "-e", JsonSerializer.Serialize(variables), Path.Combine(Home, "playbooks", playbook + ".yaml") })
            {
                startInfo.ArgumentList.Add(argument);
            }
            Log(LoggingLevel.DEBUG1, $"Running ansible-playbook {string.Join(" ", startInfo.ArgumentList)}");
            using Process process = Process.Start(startInfo)!;
            // stderr is read in the background while stdout is read to the end, so a full pipe
            // can't stall the child process.
            Task<string> errors = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // stdout lines come before stderr lines, each logged at INFO; empty lines are dropped.
            foreach (string line in (output + "\n" + errors.Result).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                Log(LoggingLevel.INFO, line);
            }
            // A non-zero exit fails the job after its output has been logged.
            Require(process.ExitCode == 0, $"{playbook} failed on {string.Join(", ", hosts)} with exit code {process.ExitCode}.");
        }
    }
}
