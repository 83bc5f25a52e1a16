/*
 * Wraps the Windows InternetGetConnectedState function so callers can check for a connection
 * before sending; the reserved argument must be zero and description receives connection-type
 * flags.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace InsiteCssService.Helper
{
    public static class InternetConnectionHelper
    {
        [SecurityPermissionAttribute(SecurityAction.Assert, UnmanagedCode = true)]
        public static bool GetInternetConnectionState(out int description, int reservedValue)
        {
            return ImportedInternetGetConnectedState(out description, reservedValue);
        }

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool ImportedInternetGetConnectedState(out int description, int reservedValue);
    }
}
