using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Kubeops.Lima.Cli;
using Kubeops.Lima.Lib;
using KubeOps.Commons.Interface.Logging;
using Xunit;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

// The tests share the console and the environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kubeops.Lima.Tests
{
    /// <summary>
    /// Starts the software hub stand-in on a free port and puts stubs/ first on PATH, once for all tests.
    /// </summary>
    public sealed class HubFixture : IDisposable
    {
        private readonly Process hub;

        public HubFixture()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "hub")))
            {
                root = Path.GetDirectoryName(root)!;
            }
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            hub = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory {Path.Combine(root, "stubs", "hub")}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            })!;
            hub.ErrorDataReceived += (_, _) => { };
            hub.BeginErrorReadLine();
            Url = $"http://127.0.0.1:{port}";
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            using HttpClient client = new();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    client.GetStringAsync(Url + "/packages.yaml").GetAwaiter().GetResult();
                    break;
                }
                catch (HttpRequestException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Url { get; }

        public void Dispose()
        {
            hub.Kill();
        }
    }

    [CollectionDefinition("lima")]
    public class LimaCollection : ICollectionFixture<HubFixture>
    {
    }

    /// <summary>
    /// Each test gets a fresh LIMA_HOME and the hub stand-in at LIMA_HUB, and runs lima as Main does.
    /// </summary>
    [Collection("lima")]
    public abstract class LimaTest
    {
        protected readonly string home = Directory.CreateTempSubdirectory("lima").FullName;

        protected LimaTest(HubFixture hub)
        {
            Environment.SetEnvironmentVariable("LIMA_HOME", home);
            Environment.SetEnvironmentVariable("LIMA_HUB", hub.Url);
        }

        /// <summary>
        /// Runs lima with the arguments and returns its exit code and what it printed.
        /// </summary>
        protected (int Code, string Output) Lima(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new();
            Console.SetOut(output);
            try
            {
                return (new Program().Start(args, new LimaLib(LoggingLevel.INFO)).GetAwaiter().GetResult(), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Writes a file in LIMA_HOME and returns its path.
        /// </summary>
        protected string WriteFile(string name, string content)
        {
            string path = Path.Combine(home, name);
            File.WriteAllText(path, content);
            return path;
        }

        protected string StorageText() => File.ReadAllText(Path.Combine(home, "demo", "clusterStorage.yaml"));

        protected ClusterStorage Storage() => new DeserializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance).Build()
            .Deserialize<ClusterStorage>(StorageText());

        /// <summary>
        /// Pulls kubernetes 1.24.8 and 1.25.4 and creates cluster demo on m1, with the given workers.
        /// </summary>
        protected void CreateDemo(params string[] workers)
        {
            Assert.Equal(0, Lima("pull", "maintenance", "kubernetes:1.24.8", "kubernetes:1.25.4").Code);
            Assert.Equal(0, Lima("create", "cluster", "-f", WriteFile("cluster.yaml", "clusterName: demo\nmasterHost: m1\nmasterUser: root\nkubernetesVersion: 1.24.8\n")).Code);
            if (workers.Length > 0)
            {
                Assert.Equal(0, Lima("create", "nodes", "-f", WriteFile("workers.yaml", $"clusterName: demo\nworkers: [{string.Join(", ", workers)}]\n")).Code);
            }
        }

        /// <summary>
        /// Asserts that lima refuses the call, ending on one error line, and leaves the cluster's storage as it was.
        /// </summary>
        protected void AssertRefused(string[] args)
        {
            string before = StorageText();
            (int code, string output) = Lima(args);
            Assert.Equal(1, code);
            Assert.Matches("(^|\n)Error: [^\n]+\n$", output);
            Assert.Equal(before, StorageText());
        }
    }
}
