/*
 * Runs the lima rollout commands against a demo cluster and checks the exit code, the PLAY lines
 * in the output and the values kept in Storage().Config. xUnit builds a new instance for each
 * test, so the constructor's CreateDemo runs before every case, including each Theory row.
 */
using Xunit;

namespace Kubeops.Lima.Tests
{
    public class RolloutTests : LimaTest
    {
        public RolloutTests(HubFixture hub) : base(hub)
        {
            // The plays list m1 besides these two workers, so the demo cluster has three nodes.
            CreateDemo("w1", "w2");
        }

        [Fact]
        public void ChangeRuntimeRunsInGroupsAndStoresTheRuntime()
        {
            (int code, string output) = Lima("change", "runtime", "demo", "-r", "containerd", "-s", "2");
            Assert.Equal(0, code);
            Assert.Contains("PLAY [changeRuntime]\nok: [m1]\nok: [w1]\nPLAY [changeRuntime]\nok: [w2]\nSet", output);
            Assert.Equal("containerd", Storage().Config["containerRuntime"]);
        }

        [Fact]
        public void InstallOverlayRunsOnTheMasterWithTheParameters()
        {
            (int code, string output) = Lima("install", "overlay", "demo", "-c", "calico", "-f", WriteFile("params.yaml", "podSubnet: 10.244.0.0/16\n"), "--log", "Debug1");
            Assert.Equal(0, code);
            Assert.Contains("\"podSubnet\":\"10.244.0.0/16\"", output);
            Assert.Contains("PLAY [installOverlay]\nok: [m1]\nSet", output);
            Assert.Equal("calico", Storage().Config["pluginNetwork"]);
        }

        [Fact]
        public void UpdateRunsOnEveryNode()
        {
            string template = WriteFile("tpl.cfg", "frontend api\n");
            (int code, string output) = Lima("update", "demo", "-b", "-t", template, "--log", "Debug1");
            Assert.Equal(0, code);
            Assert.Contains($"\"template\":\"{template}\"", output);
            Assert.Contains("PLAY [updateLoadbalancer]\nok: [m1]\nRunning", output);
            Assert.EndsWith("PLAY [updateLoadbalancer]\nok: [w2]\n", output);
            // A registry value is set first, since the row running update demo -r on a freshly
            // created cluster is among the refused ones.
            Lima("change", "config", "demo", "--key", "registry", "--value", "registry.local:5000");
            Assert.Equal((0, "PLAY [updateRegistry]\nok: [m1]\nok: [w1]\nok: [w2]\n"), Lima("update", "demo", "-r", "-s", "3"));
        }

        [Fact]
        public void UpgradeApplyStoresTheVersionThatPlanOffers()
        {
            // After 1.25.4 is applied, the plan drops it and offers only 1.26.1, while applying
            // 1.26.1 directly is among the refused theory rows.
            Assert.Equal((0, "1.25.4\n1.26.1\n"), Lima("upgrade", "plan", "demo"));
            (int code, string output) = Lima("upgrade", "apply", "demo", "-v", "1.25.4", "-s", "2");
            Assert.Equal(0, code);
            Assert.Contains("PLAY [upgrade]\nok: [m1]\nok: [w1]\nPLAY [upgrade]\nok: [w2]\nSet", output);
            Assert.Equal("1.25.4", Storage().Config["kubernetesVersion"]);
            Assert.Equal((0, "1.26.1\n"), Lima("upgrade", "plan", "demo"));
        }

        [Theory]
        [InlineData("change", "runtime", "demo", "-r", "rkt")]
        [InlineData("install", "overlay", "demo", "-c", "flannel")]
        [InlineData("install", "overlay", "demo", "-c", "weave", "-f", "missing.yaml")]
        [InlineData("update", "demo", "-b", "-t", "missing.cfg")]
        [InlineData("update", "demo")]
        [InlineData("update", "demo", "-r")]
        [InlineData("upgrade", "plan", "other")]
        [InlineData("upgrade", "apply", "demo", "-v", "1.24.8")]
        [InlineData("upgrade", "apply", "demo", "-v", "1.23.0")]
        [InlineData("upgrade", "apply", "demo", "-v", "1.26.1")]
        public void RolloutErrorsLeaveTheStorage(params string[] args)
        {
            AssertRefused(args);
        }
    }
}
