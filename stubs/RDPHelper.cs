// Stand-in for the host SDK's remote-session helper: on this system a session is remote when the
// process was started from an SSH connection.
namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public static class RDPHelper
    {
        /// <summary>
        /// True when the process's environment holds SSH_CONNECTION; false when it does not or
        /// cannot be read.
        /// </summary>
        public static bool IsRemoteSession(int processId)
        {
            try
            {
                return File.ReadAllText($"/proc/{processId}/environ").Split('\0').Any(entry => entry.StartsWith("SSH_CONNECTION="));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
