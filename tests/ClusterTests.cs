/*
 * Runs lima's cluster commands end to end through LimaTest.Lima, with the stub ansible-playbook on
 * PATH and the hub at LIMA_HUB. Most tests first build cluster demo on m1 with CreateDemo, then
 * check the exit code, the playbook output logged at INFO and the saved clusterStorage.yaml. The
 * error cases go through AssertRefused, which wants exit code 1, a closing Error line and the
 * storage file unchanged.
 */
using Xunit;

namespace Kubeops.Lima.Tests
{
    public class ClusterTests : LimaTest
    {
        public ClusterTests(HubFixture hub) : base(hub)
        {
        }

        [Fact]
        public void CreateClusterRunsOnTheMasterAndStoresTheCluster()
        {
            // create cluster needs kubernetes 1.24.8 pulled first.
            Lima("pull", "maintenance", "kubernetes:1.24.8");
            (int code, string output) = Lima("create", "cluster", "-f", WriteFile("cluster.yaml", "clusterName: demo\nmasterHost: m1\nmasterUser: root\nkubernetesVersion: 1.24.8\nsudo: true\n"));
            Assert.Equal(0, code);
            Assert.Contains("PLAY [createCluster]\nok: [m1]\n", output);
            // The YAML true comes back as the text "true", as Config holds strings.
            Assert.Equal("true", Storage().Config["sudo"]);
            Assert.Equal(new[] { "m1" }, Storage().Masters);
        }

        [Fact]
        public void CreateNodesJoinsAndAddsTheHosts()
        {
            CreateDemo();
            (int code, string output) = Lima("create", "nodes", "-f", WriteFile("nodes.yaml", "clusterName: demo\nmasters: [m2]\nworkers: [w1, w2]\n"));
            Assert.Equal(0, code);
            // The hosts appear masters first, in the order of the nodes file.
            Assert.Contains("PLAY [joinNodes]\nok: [m2]\nok: [w1]\nok: [w2]\n", output);
            Assert.Equal(new[] { "m1", "m2" }, Storage().Masters);
            Assert.Equal(new[] { "w1", "w2" }, Storage().Workers);
        }

        [Fact]
        public void DeleteRemovesTheNode()
        {
            CreateDemo("w1", "w2");
            (int code, string output) = Lima("delete", "demo", "-n", "w2");
            Assert.Equal(0, code);
            Assert.Contains("PLAY [deleteNode]\nok: [w2]\n", output);
            Assert.Equal(new[] { "w1" }, Storage().Workers);
        }

        [Fact]
        public void ChangeConfigStoresTheValue()
        {
            CreateDemo();
            Assert.Equal(0, Lima("change", "config", "demo", "--key", "registry", "--value", "registry.local:5000").Code);
            Assert.Equal(0, Lima("change", "config", "demo", "--key", "apiEndpointPort", "--value", "6443").Code);
            Assert.Equal("registry.local:5000", Storage().Config["registry"]);
            Assert.Equal("6443", Storage().Config["apiEndpointPort"]);
        }

        [Fact]
        public void ChangeAuditlogRunsOnTheMastersAndStoresIt()
        {
            CreateDemo("w1");
            (int code, string output) = Lima("change", "auditlog", "demo", "-a", "false");
            Assert.Equal(0, code);
            // Only m1 runs, not worker w1, and Store's Set line follows the run directly.
            Assert.Contains("PLAY [changeAuditlog]\nok: [m1]\nSet", output);
            Assert.Equal("false", Storage().Config["auditLog"]);
        }

        [Fact]
        public void RenewCertRunsOnTheMasters()
        {
            CreateDemo("w1");
            (int code, string output) = Lima("renew", "cert", "demo");
            Assert.Equal(0, code);
            Assert.Contains("PLAY [renewCerts]\nok: [m1]\nRenewed", output);
        }

        [Theory]
        [InlineData("create", "cluster", "-f", "missing.yaml")]
        [InlineData("create", "cluster", "-f", "nouser.yaml")]
        [InlineData("create", "cluster", "-f", "cluster.yaml")]
        [InlineData("create", "cluster", "-f", "unpulled.yaml")]
        [InlineData("create", "nodes", "-f", "known.yaml")]
        [InlineData("delete", "other", "-n", "w1")]
        [InlineData("delete", "demo", "-n", "w9")]
        [InlineData("change", "config", "demo", "--key", "sudo", "--value", "maybe")]
        [InlineData("change", "config", "demo", "--key", "apiEndpointPort", "--value", "70000")]
        [InlineData("change", "config", "demo", "--key", "LogLevel", "--value", "Info")]
        [InlineData("renew", "cert", "other")]
        public void ClusterErrorsLeaveTheStorage(params string[] args)
        {
            CreateDemo("w1");
            // CreateDemo wrote cluster.yaml for demo, so create cluster -f cluster.yaml is refused
            // as an existing cluster; nouser.yaml lacks masterUser, unpulled.yaml needs 1.26.1,
            // which was never pulled, and known.yaml names w1, already a worker.
            WriteFile("nouser.yaml", "clusterName: other\nmasterHost: m5\nkubernetesVersion: 1.24.8\n");
            WriteFile("unpulled.yaml", "clusterName: other\nmasterHost: m5\nmasterUser: root\nkubernetesVersion: 1.26.1\n");
            WriteFile("known.yaml", "clusterName: demo\nworkers: [w3, w1]\n");
            // Relative file names in the cases, such as missing.yaml, resolve inside LIMA_HOME.
            Directory.SetCurrentDirectory(home);
            AssertRefused(args);
            // No refused call may leave a folder for cluster other.
            Assert.False(Directory.Exists(Path.Combine(home, "other")));
        }

        [Fact]
        [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
        public void FailingRunLeavesTheStorage()
        {
            CreateDemo("w1");
            string failing = Directory.CreateTempSubdirectory("failing").FullName;
            // A script named ansible-playbook that prints a fatal line and exits with 4.
            File.WriteAllText(Path.Combine(failing, "ansible-playbook"), "#!/bin/sh\necho 'fatal: [w1]: UNREACHABLE'\nexit 4\n");
            // Owner read and execute bits let the shell run it; this call is why the test is not
            // for Windows.
            File.SetUnixFileMode(Path.Combine(failing, "ansible-playbook"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH")!;
            // Put first on PATH, the script is found before the stub, so RunPlaybook sees exit
            // code 4 and delete stops before Save.
            Environment.SetEnvironmentVariable("PATH", failing + ":" + path);
            try
            {
                AssertRefused(new[] { "delete", "demo", "-n", "w1" });
            }
            finally
            {
                // PATH is shared by all tests, so it is restored even when the assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
