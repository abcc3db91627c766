/*
 * Turns local access to the server's management controller through the host on or off by rewriting
 * a key=value settings file and then signalling a named global event, so that a waiting service
 * can pick up the change. ProcessRecord first opens that event and stops if it does not exist,
 * then reads every line of the file. It rebuilds the file in memory, replacing only the values of
 * the enabled, listen_port and srcip_range keys, and writes the whole file back before it signals.
 * Enabling also needs administrator rights and starts the IP Helper service. The snap-in class at
 * the end registers the cmdlet with PowerShell.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.ComponentModel;
using System.Threading;
using System.Management.Automation.Remoting;
using System.Security.Principal;

namespace InBandiDRACAccess
{
    [Cmdlet(VerbsLifecycle.Enable, "iDRACAccessHostRoute")]

    public class EnableiDRACAccessHostRouteCommand : PSCmdlet
    {
        /// <summary>
        /// Zero means no port was given; ValidateRange keeps any supplied port at 1024 or above, so
        /// a value of 0 always means the parameter was left out.
        /// </summary>
        private ushort port = 0;
        /// <summary>
        /// The sentinel "INIT" means no range was given; the loop keeps the existing srcip_range
        /// value in that case.
        /// </summary>
        private string iprange = "INIT";
        /// <summary>
        /// ValidateSet ignores case, so "TRUE" is accepted; any value other than "true" after
        /// lowercasing falls into the disable branch.
        /// </summary>
        [ValidateSet("True", "False", IgnoreCase = true)]
        [Parameter(Position = 0,
            Mandatory = true,
            ValueFromPipeline = false,
            ParameterSetName = "P1",
            HelpMessage = "Disable the iDRAC Access via the Host OS Route.")]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// The sentinel "NONE" means Status was not bound; ProcessRecord then prints a hint and
        /// changes nothing.
        /// </summary>
        private string status = "NONE";

        /// <summary>
        /// Port is mandatory only in set P2; in P1 it may be omitted, and then the enable branch
        /// stops at the port == 0 check.
        /// </summary>
        [ValidateRange((ushort)1024, (ushort)65535)]
        [Parameter(
            Position = 0,
            Mandatory = true,
            ValueFromPipeline = false,
            ParameterSetName = "P2")]
        [Parameter(ParameterSetName = "P1")]
        public ushort Port
        {
            get { return port; }
            set { port = value; }
        }

        [ValidatePattern(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}/\d{1,2}\b")]
        [Parameter(
            Position = 0,
            ValueFromPipeline = false,
            HelpMessage = "Specify an allowed IP range to acess iDRAC via Host OS.",
            ParameterSetName = "P3")]
        [Parameter(ParameterSetName = "P1")]
        public string IPRange
        {
            get { return iprange; }
            set { iprange = value; }
        }

        [MTAThread]
        protected override void ProcessRecord()
        {
            System.Threading.EventWaitHandle serviceoniDRAC;
            try
            {
                // If the event is missing, the exception message is printed and the method returns
                // before the file is read or written.
                serviceoniDRAC = System.Threading.EventWaitHandle.OpenExisting("Global\\ismostoidrac");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }
            string mFolderPath = "";
            string mFullPath = "";
            string filename = "dcos2idrac.ini";
            mFolderPath = "C:\\Program Files\\Fabrikam\\SysMgt\\iSM\\ini";
            mFullPath = mFolderPath + "\\" + filename;
            string newText = "";
            string[] textSplit;
            // This read runs before Status is checked, so a missing file throws even when no
            // parameters were given.
            string[] sStringArr = File.ReadAllLines(mFullPath);
            string targetport = "NIL";
            string targetenabled = "NIL";
            if (status.Equals("NONE"))
            {
                Console.WriteLine("Please specify the parameters.\n");

            }
            else
            {
                if (status.ToLower().Equals("true"))
                {
                    if (!IsAdministrator())
                    {
                        Console.WriteLine("\nAccess denied. This task requires administrator privileges.\n\n");
                        return;
                    }
                    // A zero port means Port was omitted from parameter set P1.
                    if (port == 0)
                    {
                        Console.WriteLine("Please enter a valid port#.\n");
                        return;
                    }
                    else
                    {
                        foreach (var line in sStringArr)
                        {

                            // This is a substring match, so any line containing "enabled" is
                            // treated as this key. Only textSplit[1] is kept, so text after a
                            // second '=' is dropped when the line is rewritten.
                            if (line.Contains("enabled"))
                            {
                                textSplit = line.Split('=');
                                if (textSplit.Length > 1)
                                {
                                    // The value as the file had it, so that only a request that
                                    // repeats an enabled setting counts as a duplicate below.
                                    targetenabled = textSplit[1].Trim();
                                    if (textSplit[1].Trim().Length == 0)
                                    {
                                        newText = newText + textSplit[0] + "=" + status + "\n";
                                        continue;
                                    }
                                    else
                                    {
                                        // Example: with "enabled=False" and port 8443, "False" is
                                        // not "8443", so the line becomes "enabled=True", written
                                        // in the caller's casing. A line that is not rewritten
                                        // falls through to the checks below and is then copied as
                                        // it stands.
                                        if (!textSplit[1].Trim().Equals(port.ToString())) //Current Port Does not Match Requested Host Port Routing Port
                                        {
                                            newText = newText + textSplit[0] + "=" + status + "\n";
                                            continue;
                                        }
                                    }
                                }

                            }
                            if (line.Contains("listen_port"))
                            {

                                textSplit = line.Split('=');
                                if (textSplit.Length > 1)
                                {
                                    if (textSplit[1].Trim().Length == 0)
                                    {
                                        newText = newText + textSplit[0] + "=" + port + "\n";
                                        continue;
                                    }
                                    else
                                    {
                                        // A matching port leaves the line unchanged but records it
                                        // in targetport, so the srcip_range check can detect a
                                        // repeat request. targetport holds the trimmed text, as
                                        // compared here.
                                        if (textSplit[1].Trim().Equals(port.ToString()))
                                        {
                                            targetport = textSplit[1].Trim();
                                        }

                                        else
                                        {
                                            newText = newText + textSplit[0] + "=" + port + "\n";
                                            // The old value is recorded even when it is replaced.
                                            // The duplicate check below can then match only if the old port
                                            // already equalled the requested one.
                                            targetport = textSplit[1];
                                            continue;
                                        }
                                    }
                                }

                            }
                            // This check depends on enabled and listen_port appearing earlier in the
                            // file; otherwise targetenabled or targetport is still "NIL" and the
                            // duplicate check cannot fire. A disabled feature is enabled again
                            // with its configured port.
                            if (line.Contains("srcip_range"))
                            {
                                textSplit = line.Split('=');
                                if (textSplit.Length > 1)
                                {
                                    if (textSplit[1].Trim().Length == 0 && !iprange.Equals("INIT"))
                                    {
                                        newText = newText + textSplit[0] + "=" + iprange + "\n";
                                        continue;
                                    }
                                    else
                                    {
                                        if (textSplit[1].Trim().Equals(iprange) || iprange.Equals("INIT"))
                                        {
                                            if (targetport.Equals(port.ToString()) && targetenabled.ToLower().Equals("true"))
                                            {
                                                Console.WriteLine("Port is already in use. Please try with a different port#.\n");
                                                return;
                                            }
                                        }
                                        if (!iprange.Equals("INIT"))
                                        {
                                            newText = newText + textSplit[0] + "=" + iprange + "\n";
                                            continue;
                                        }
                                    }
                                }
                            }
                            // Every kept line is rejoined with "\n", so the rewritten file uses LF
                            // endings and ends with a trailing newline.
                            newText += line;
                            newText += "\n";

                        }
                        // The whole file is replaced by the rebuilt text; lines left unchanged
                        // above are copied back as they were.
                        File.WriteAllText(mFullPath, newText);
                        Process netStartProcess = new Process();
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.FileName = "cmd.exe";
                        // cmd.exe runs "net start" hidden, and the process is not waited on; only its
                        // handle is released. The success message below is printed whatever that
                        // command's outcome is.
                        startInfo.Arguments = "/C net start \"IP Helper\"";
                        netStartProcess.StartInfo = startInfo;
                        netStartProcess.Start();
                        netStartProcess.Close();
                        Console.WriteLine("iDRAC access via Host OS feature configuration has been updated successfully.\n");
                        Console.WriteLine("Please verify and enable the firewall rule \"OS2iDRAC\" for this feature to work.\n");
                    }
                }
                else
                {
                    // Disabling rewrites only the enabled key, using the same rule as the enable
                    // branch. listen_port and srcip_range are left as they are.
                    foreach (var line in sStringArr)
                    {

                        if (line.Contains("enabled"))
                        {
                            textSplit = line.Split('=');
                            if (textSplit.Length > 1)
                            {
                                if (textSplit[1].Trim().Length == 0)
                                {
                                    newText = newText + textSplit[0] + "=" + status + "\n";
                                    continue;
                                }
                                else
                                {
                                    if (!textSplit[1].Trim().Equals(port.ToString())) //Current Port Does not Match Requested Host Port Routing Port
                                    {
                                        newText = newText + textSplit[0] + "=" + status + "\n";
                                        continue;
                                    }

                                }
                            }

                        }

                        newText += line;
                        newText += "\n";
                    }
                    File.WriteAllText(mFullPath, newText);
                    Console.WriteLine("The feature iDRAC access via Host OS is disabled.\n");
                }
                // The event is signalled only after the file has been written, so whatever waits
                // on it reads the updated settings. The "NONE" path and the early returns never
                // reach this line.
                serviceoniDRAC.Set();
                serviceoniDRAC.Close();
            }
        }
        public static bool IsAdministrator()
        {
            // This checks the current process token; in a non-elevated session under UAC, the
            // Administrator role check returns false.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

    }
}

/// <summary>
/// RunInstaller(true) lets InstallUtil register this snap-in. Add-PSSnapin then loads it by the
/// name returned by Name.
/// </summary>
[RunInstaller(true)]
public class EnableiDRACAccessHostRoutePSSnapIn : PSSnapIn
{
    public EnableiDRACAccessHostRoutePSSnapIn()
    : base()
    {
    }

    public override string Name
    {
        get
        {
            return "EnableiDRACAccessHostRoutePSSnapIn";
        }
    }

    public override string Vendor
    {
        get
        {
            return "Fabrikam";
        }
    }

    /// <summary>
    /// The resource properties use PSSnapIn's "base name, resource id" string form.
    /// </summary>
    public override string VendorResource
    {
        get
        {
            return "EnableiDRACAccessHostRoutePSSnapIn, Fabrikam";
        }
    }

    public override string Description
    {
        get
        {
            return "This is a PowerShell snap-in that includes the InBand iDRAC Access cmdlet.";
        }
    }

    public override string DescriptionResource
    {
        get
        {
            return
        "EnableiDRACAccessHostRoutePSSnapIn, " +
        "This is a PowerShell snap-in that includes the InBand iDRAC Access cmdlet.";
        }
    }
}
