/*
 * Checks the hub commands against the packages.yaml of the hub started by HubFixture: listing by
 * type, pulling into LIMA_HOME/packages, and refusals that write nothing.
 */
using Xunit;

namespace Kubeops.Lima.Tests
{
    public class HubTests : LimaTest
    {
        public HubTests(HubFixture hub) : base(hub)
        {
        }

        [Fact]
        public void GetMaintenanceListsOnlyMaintenancePackages()
        {
            // Only maintenance entries, in the hub file's order, one name:version per line.
            Assert.Equal((0, "kubernetes:1.24.8\nkubernetes:1.25.4\nkubernetes:1.26.1\ncrio:1.25.0\ncontainerd:1.6.8\n"), Lima("get", "maintenance"));
        }

        [Fact]
        public void GetOverlayListsOnlyOverlayPackages()
        {
            Assert.Equal((0, "calico:3.24.1\nweave:2.8.1\n"), Lima("get", "overlay"));
        }

        [Fact]
        public void PullMaintenanceSavesEachPackage()
        {
            Assert.Equal(0, Lima("pull", "maintenance", "kubernetes:1.24.8", "crio:1.25.0").Code);
            Assert.Contains("kubernetes 1.24.8", File.ReadAllText(Path.Combine(home, "packages", "kubernetes", "1.24.8")));
            Assert.Contains("crio 1.25.0", File.ReadAllText(Path.Combine(home, "packages", "crio", "1.25.0")));
        }

        [Theory]
        [InlineData("", "get", "maintenance")]
        [InlineData("http://127.0.0.1:1", "get", "overlay")]
        [InlineData(null, "pull", "maintenance", "kubernetes:1.24.8", "kubernetes:9.9.9")]
        [InlineData(null, "pull", "maintenance", "calico:3.24.1")]
        public void HubErrorsPullNothing(string? hubUrl, params string[] args)
        {
            // null keeps the fixture's hub; LimaTest's constructor sets LIMA_HUB again for the
            // next test, so a changed value does not carry over.
            if (hubUrl != null)
            {
                Environment.SetEnvironmentVariable("LIMA_HUB", hubUrl);
            }
            (int code, string output) = Lima(args);
            Assert.Equal(1, code);
            Assert.StartsWith("Error: ", output);
            // With an empty LIMA_HUB, a closed port, an unknown version or an overlay package, no
            // packages folder is created, not even for the known kubernetes:1.24.8.
            Assert.False(Directory.Exists(Path.Combine(home, "packages")));
        }
    }
}
