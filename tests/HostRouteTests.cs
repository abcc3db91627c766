/*
 * Drives Enable-iDRACAccessHostRoute against a dcos2idrac.ini file and an event file in the temp
 * folder, then checks the rewritten settings, the printed message and whether the event was set. A
 * non-empty event file means Set ran, because the stub's Set writes to it. An empty one means the
 * cmdlet stopped before signalling.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test runs in a folder of its own that holds dcos2idrac.ini under the name the cmdlet's
    /// Windows path has on Linux, with the event in place as the settings service leaves it.
    /// </summary>
    public class HostRouteTests : IDisposable
    {
        /// <summary>
        /// On Linux a backslash is an ordinary character and the name does not start with '/', so
        /// this is one relative file name inside the test's current folder.
        /// </summary>
        const string Ini = @"C:\Program Files\Fabrikam\SysMgt\iSM\ini\dcos2idrac.ini";
        /// <summary>
        /// Matches the path that EventWaitHandle.OpenExisting builds for the name
        /// Global\ismostoidrac, so this file counts as an existing event.
        /// </summary>
        static readonly string Event = Path.Combine(Path.GetTempPath(), @"Global\ismostoidrac");
        readonly string oldFolder = Environment.CurrentDirectory;

        public HostRouteTests()
        {
            // A fresh current folder per test gives the relative Ini name a new location each
            // time.
            Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Ini, "enabled=False\nlisten_port=\nsrcip_range=\n");
            File.WriteAllText(Event, "");
        }

        public void Dispose()
        {
            File.Delete(Event);
            Directory.Delete(Environment.CurrentDirectory, true);
            Environment.CurrentDirectory = oldFolder;
        }

        static string Run(string parameters) => Host.Run("InBandiDRACAccess.dll", "Enable-iDRACAccessHostRoute " + parameters);

        [Fact]
        public void EnableWritesTheSettingsAndSetsTheEvent()
        {
            string output = Run("-Status True -Port 8443 -IPRange 169.254.0.2/24");

            Assert.Equal("enabled=True\nlisten_port=8443\nsrcip_range=169.254.0.2/24\n", File.ReadAllText(Ini));
            Assert.Contains("iDRAC access via Host OS feature configuration has been updated successfully.", output);
            Assert.NotEqual("", File.ReadAllText(Event));
        }

        [Fact]
        public void DisableRewritesOnlyEnabled()
        {
            File.WriteAllText(Ini, "enabled=True\nlisten_port=8443\nsrcip_range=169.254.0.2/24\n");

            string output = Run("-Status False");

            Assert.Equal("enabled=False\nlisten_port=8443\nsrcip_range=169.254.0.2/24\n", File.ReadAllText(Ini));
            Assert.Contains("The feature iDRAC access via Host OS is disabled.", output);
            Assert.NotEqual("", File.ReadAllText(Event));
        }

        [Fact]
        public void SamePortIsRefusedOnlyWhileEnabled()
        {
            // With enabled still True, the test expects the spaced form to be read, port 8443 to
            // be refused, and neither file to change.
            const string settings = "enabled = True\nlisten_port = 8443\nsrcip_range = 169.254.0.2/24\n";
            File.WriteAllText(Ini, settings);

            string output = Run("-Status True -Port 8443");

            Assert.Contains("Port is already in use. Please try with a different port#.", output);
            Assert.Equal(settings, File.ReadAllText(Ini));
            Assert.Equal("", File.ReadAllText(Event));

            File.WriteAllText(Ini, settings.Replace("True", "False"));

            output = Run("-Status True -Port 8443");

            Assert.DoesNotContain("Port is already in use.", output);
            // Only the enabled value is rewritten: "enabled = False" becomes "enabled =True",
            // which keeps the key and its space but drops the space after '='. The other lines
            // stay untouched.
            Assert.Equal("enabled =True\nlisten_port = 8443\nsrcip_range = 169.254.0.2/24\n", File.ReadAllText(Ini));
            Assert.NotEqual("", File.ReadAllText(Event));
        }

        [Fact]
        public void EnableWithoutPortAsksForOne()
        {
            string output = Run("-Status True");

            Assert.Contains("Please enter a valid port#.", output);
            Assert.Equal("", File.ReadAllText(Event));
        }

        [Fact]
        public void WithoutTheEventNothingIsWritten()
        {
            File.Delete(Event);

            string output = Run("-Status True -Port 8443");

            // With the event file deleted, OpenExisting throws WaitHandleCannotBeOpenedException.
            // Its message reaches the output, and the ini stays as the constructor wrote it.
            Assert.Contains("No handle of the given name exists.", output);
            Assert.Equal("enabled=False\nlisten_port=\nsrcip_range=\n", File.ReadAllText(Ini));
        }
    }
}
