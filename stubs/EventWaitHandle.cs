/*
 * Stand-in for Windows' named global events, which .NET on Linux does not have (it throws
 * PlatformNotSupportedException). The event is a file of that name in the temp folder, made by
 * whatever waits on it (stubs/settings-service); setting it writes to the file. The class keeps
 * the framework's full name, so the cmdlet's code binds to it unchanged; a Windows build leaves
 * this file out.
 */
using System.IO;

namespace System.Threading
{
    internal class EventWaitHandle
    {
        private readonly string path;

        private EventWaitHandle(string path)
        {
            this.path = path;
        }

        public static EventWaitHandle OpenExisting(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            if (!File.Exists(path))
            {
                throw new WaitHandleCannotBeOpenedException();
            }
            return new EventWaitHandle(path);
        }

        public void Set()
        {
            File.WriteAllText(path, "set\n");
        }

        public void Close()
        {
        }
    }
}
