/*
 * Stand-in for Windows accounts, which .NET on Linux does not have (it throws
 * PlatformNotSupportedException). The classes keep the framework's full names, so the cmdlets'
 * code binds to them unchanged; a Windows build leaves this file out.
 */
namespace System.Security.Principal
{
    internal class WindowsIdentity
    {
        /// <summary>
        /// This machine's domain and user, as DOMAIN\user.
        /// </summary>
        public string Name { get; } = Environment.UserDomainName + "\\" + Environment.UserName;

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity();
        }
    }

    internal class WindowsPrincipal
    {
        public WindowsPrincipal(WindowsIdentity identity)
        {
        }

        /// <summary>
        /// Only a privileged process (root) is in the Administrator role.
        /// </summary>
        public bool IsInRole(WindowsBuiltInRole role)
        {
            return role == WindowsBuiltInRole.Administrator && Environment.IsPrivilegedProcess;
        }
    }
}
