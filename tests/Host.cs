using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;

// Cwd, PATH, the settings and the Console are the process's own: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs a cmdlet as a user would: its dll imported into PowerShell, stubs/ first on PATH, and the
    /// console's input given and its output read back.
    /// </summary>
    public static class Host
    {
        static Host()
        {
            string stubs = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            stubs = Path.Combine(stubs, "stubs");
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public static string Run(string dll, string command, string input = "")
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                using PowerShell ps = PowerShell.Create();
                ps.AddScript($"Import-Module '{Path.Combine(AppContext.BaseDirectory, dll)}'; {command}").Invoke();
                return output + string.Concat(ps.Streams.Error.Select(e => e + "\n"));
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        public static string User => Environment.UserDomainName + "\\" + Environment.UserName;
    }
}
