/*
 * Checks lima's version and log level handling: version prints the library's informational
 * version, and --log filters which messages reach the output.
 */
using System.Reflection;
using Kubeops.Lima.Lib;
using Xunit;

namespace Kubeops.Lima.Tests
{
    public class StartTests : LimaTest
    {
        public StartTests(HubFixture hub) : base(hub)
        {
        }

        [Fact]
        public void VersionPrintsTheLibraryVersion()
        {
            string version = typeof(LimaLib).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
            Assert.Equal((0, version + "\n"), Lima("version"));
        }

        [Fact]
        public void LogLevelHidesMessagesAboveIt()
        {
            // The default level shows the pull message, Error hides it and DEBUG1 shows it, so
            // level names match regardless of case.
            Assert.Contains("Pulled crio:1.25.0", Lima("pull", "maintenance", "crio:1.25.0").Output);
            Assert.Equal((0, ""), Lima("pull", "maintenance", "crio:1.25.0", "--log", "Error"));
            Assert.Contains("Pulled crio:1.25.0", Lima("pull", "maintenance", "crio:1.25.0", "--log", "DEBUG1").Output);
            (int code, string output) = Lima("version", "--log", "nonsense");
            Assert.Equal(0, code);
            Assert.StartsWith("Warning: unknown log level nonsense", output);
        }
    }
}
