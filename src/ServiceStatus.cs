using System.Runtime.InteropServices;

namespace POPClient
{
    public enum ServiceState
    {
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_RUNNING = 0x00000004,
    }

    /// <summary>
    /// SERVICE_STATUS of the Service Control Manager, passed whole to SetServiceStatus in advapi32.dll.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus
    {
        public int dwServiceType;
        public ServiceState dwCurrentState;
        public int dwControlsAccepted;
        public int dwWin32ExitCode;
        public int dwServiceSpecificExitCode;
        public int dwCheckPoint;
        public int dwWaitHint;
    };
}
