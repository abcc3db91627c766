/*
 * Registers the assembly holding the cmdlet as a Windows PowerShell snap-in. RunInstaller lets the
 * installer utility record it. The properties supply the name, vendor and description that
 * PowerShell shows when the snap-in is listed or added.
 */
using System.Management.Automation;
using System.ComponentModel;

[RunInstaller(true)]
public class InvokeiDRACHardResetPSSnapIn : PSSnapIn
{
    /// <summary>
    /// Create an instance of the InvokeiDRACHardResetPSSnapIn class
    /// </summary>
    public InvokeiDRACHardResetPSSnapIn()
        : base()
    {
    }

    /// <summary>
    /// Get the name of the snap-in
    /// </summary>
    public override string Name
    {
        get
        {
            // The name passed to Add-PSSnapin to load the cmdlet into a session.
            return "InvokeiDRACHardResetPSSnapIn";
        }
    }

    /// <summary>
    /// Get the vendor of the snap-in
    /// </summary>
    public override string Vendor
    {
        get
        {
            return "Torritix";
        }
    }

    /// <summary>
    /// Get the resources used for localization
    /// </summary>
    /// <remarks>
    /// Format of the entry is :
    /// Base Name (of resource) + "," + Assembly Name (of the binary that contains the resources)
    /// </remarks>
    public override string VendorResource
    {
        get
        {
            // PowerShell resolves this pair to localized vendor text; the resource base name
            // matches the snap-in name.
            return "InvokeiDRACHardResetPSSnapIn, Torritix";
        }
    }

    /// <summary>
    /// Get the description of the snap-in
    /// </summary>
    public override string Description
    {
        get
        {
            return "This is a PowerShell snap-in that includes the iDRACHardReset cmdlet.";
        }
    }

    /// <summary>
    /// Gets the description key used for localization
    /// </summary>
    /// <remarks>
    /// Format of the entry is:
    /// Base Name (of resource) + "," + Description Key
    /// </remarks>
    public override string DescriptionResource
    {
        get
        {
            // The key after the comma is the full description text, so the localized lookup key is
            // the same string the Description property returns.
            return "InvokeiDRACHardResetPSSnapIn,This is a PowerShell snap-in that includes the iDRACHardReset cmdlet.";
        }
    }
}
