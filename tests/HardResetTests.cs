/*
 * Runs Invoke-iDRACHardReset through Host.Run with scripted console lines and judges each path
 * only by the printed text: confirm, re-prompt then refuse, -Force, and -WhatIf.
 */
using System;
using Xunit;

namespace Tests
{
    public class HardResetTests
    {
        const string Prompt = "Do you want to proceed with this operation? (Y/N)";
        const string Again = "Please enter a valid option (Y/N)";

        static string Run(string command, string input = "") => Host.Run("iDRACHardReset.dll", command, input);

        [Fact]
        public void ConfirmedResetNamesTheUser()
        {
            string output = Run("Invoke-iDRACHardReset", "y\n");

            Assert.Contains(Prompt, output);
            Assert.Contains("The iDRAC Hard Reset operation is performed by system OS user " + Host.User + " from the operating system (OS) on ", output);
        }

        [Fact]
        public void OtherRepliesAskAgainAndNStops()
        {
            string output = Run("Invoke-iDRACHardReset", "maybe\nN\n");

            // Splitting on the re-prompt gives two pieces only when it appears exactly once:
            // "maybe" earns one re-prompt, then N ends the run before any result message.
            Assert.Equal(2, output.Split(Again).Length);
            Assert.DoesNotContain("iDRAC Hard Reset operation", output);
        }

        [Fact]
        public void ForceSkipsThePromptAndPrintsTheDevicesAnswer()
        {
            // The test expects the message that code 3 selects; the finally block clears the
            // variable so later tests, which run one at a time, do not see it.
            Environment.SetEnvironmentVariable("HARDRESET_RETURNVALUE", "3");
            try
            {
                string output = Run("Invoke-iDRACHardReset -Force");

                Assert.DoesNotContain(Prompt, output);
                Assert.Contains("An unprivileged user " + Host.User + " tried to perform an iDRAC Hard Reset operation", output);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HARDRESET_RETURNVALUE", null);
            }
        }

        [Fact]
        public void WhatIfResetsNothing()
        {
            // ShouldProcess refuses under -WhatIf before the prompt is shown, so the y line is
            // never read.
            string output = Run("Invoke-iDRACHardReset -WhatIf", "y\n");

            Assert.DoesNotContain(Prompt, output);
            Assert.DoesNotContain("iDRAC Hard Reset operation", output);
        }
    }
}
