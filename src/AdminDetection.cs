using System.Security.Principal;

namespace XSOverlayAdminDetection
{
    public static class AdminDetection
    {
        // Under Mono, membership of the root group counts as Administrator.
        public static bool IsRunningAsAdmin() =>
            new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
    }
}
