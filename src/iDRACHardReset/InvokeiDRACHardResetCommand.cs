/*
 * Asks the console user to confirm, then runs a hidden child PowerShell that finds the
 * DCIM_iSMService WMI object and invokes its iDRACHardReset method. ProcessRecord drives the whole
 * flow. The prompt loop decides whether to continue. The child's standard output is scanned for
 * the ReturnValue line. That number picks the message printed before a five-second pause.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Management.Automation;
using System.Management;
using System.Security.Principal;

namespace iDRACHardReset
{
    [Cmdlet(VerbsLifecycle.Invoke, "iDRACHardReset", SupportsShouldProcess = true)]
    public class InvokeiDRACHardResetCommand : PSCmdlet
    {
        /// <summary>
        /// Backing field for the Force switch; it stays false unless the switch is given.
        /// </summary>
        private bool force = false;

        [Parameter]
        public SwitchParameter Force
        {
            get { return force; }
            set { force = value; }
        }  

        protected override void ProcessRecord()
        {
            string yes_no = "N"; 
            // ShouldProcess says no under -WhatIf or a -Confirm answered No, and nothing is reset;
            // otherwise the prompt runs whenever Force is absent.
            if (!ShouldProcess("iDRAC"))
            {
                return;
            }
            if (Force == false)
            {
               Console.WriteLine("\nThis will reset the iDRAC. Do you want to proceed with this operation? (Y/N): ");
               yes_no = Console.ReadLine() ?? "N";

               // Repeats until the reply is exactly Y, y, N or n; any other text, including an
               // empty line or "yes", asks again. Closed input counts as N.
               while ( !string.Equals(yes_no, "Y") && !string.Equals(yes_no, "y") && !string.Equals(yes_no, "n") && !string.Equals(yes_no, "N") ) 
               {
                     Console.WriteLine("\nPlease enter a valid option (Y/N): ");
                     yes_no = Console.ReadLine() ?? "N";
               }

               if ( string.Equals(yes_no, "n") || string.Equals(yes_no, "N") )
               {
                    return;
               }
            }

            // Stays -1 when no ReturnValue line carries a number, which matches none of the
            // branches below, so only blank lines are printed.
            short return_value = -1;

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = "powershell.exe";
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            // The pipeline passes the WMI service instance to Invoke-WmiMethod, whose printed
            // result holds a "ReturnValue : n" line that the parsing below reads.
            startInfo.Arguments = @"/C Get-WmiObject -namespace root\cimv2\dcim -class DCIM_iSMService | "+
                                  @"Invoke-WmiMethod -name iDRACHardReset";
            process.StartInfo = startInfo;
            process.Start();
            
            // ReadToEnd blocks until the child closes its output, so the scan sees the full
            // result; splitting on '\n' leaves a trailing '\r' that Trim later removes.
            string [] result_array = process.StandardOutput.ReadToEnd().Split('\n');
            process.Close();
            foreach (string str in result_array)
            {
                if (str.Contains("ReturnValue"))
                {
                    // For example, "ReturnValue      : 0" splits at ':' into a name and " 0",
                    // which trims to 0; a blank value stops the scan and keeps the earlier value.
                    string [] value_array = str.Split(':');
                    if ( value_array[1].Trim() == "" || value_array[1].Trim().Length == 0 )
                    {  
                        break;
                    }
                    else
                    {
                        return_value = short.Parse(value_array[1].Trim());
                    }
                }
            } 

            string result_message = "";

            // Codes 0 through 4 each select one message; 0 means the reset ran, and it names the
            // current Windows user and the local time.
            if (return_value == 0) 
            { 
                result_message = "The iDRAC Hard Reset operation is performed by system OS user " + WindowsIdentity.GetCurrent().Name + " from the operating system (OS) on " 
                               + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy") + ".";
            } 
            else if (return_value == 1) 
            { 
                result_message = "Unable to complete the iDRAC Hard Reset operation because BIOS on the server does not support this feature.";
            } 
            else if (return_value == 2) 
            { 
                result_message = "Unable to complete iDRAC Hard Reset operation because this feature is supported only on 13th Generation PowerEdge servers or later.";
            } 
            else if (return_value == 3) 
            { 
                result_message = "An unprivileged user " + WindowsIdentity.GetCurrent().Name + " tried to perform an iDRAC Hard Reset operation from the operating system (OS).";
            } 
            else if (return_value == 4) 
            { 
                result_message = "Unable to perform the iDRAC Hard Reset operation either because of an unsupported CPLD firmware version or the iDRAC Hard reset feature is currently disabled on iDRAC.";
            } 

            Console.WriteLine("\n"+result_message+"\n");
            // Keeps the console open for five seconds so the result can be read.
            Thread.Sleep(5000);
        }
    }
}
