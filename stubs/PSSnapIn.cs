/*
 * Stand-in for Windows PowerShell's snap-in base class, which PowerShell 7 does not have. It holds
 * only the members that the snap-in classes override; PowerShell itself reads them from the
 * snap-in.
 */
namespace System.Management.Automation
{
    public abstract class PSSnapIn
    {
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        public abstract string VendorResource { get; }

        public abstract string Description { get; }

        public abstract string DescriptionResource { get; }
    }
}
