/*
 * Stand-in for the Windows Service Control Manager's SetServiceStatus (advapi32.dll), which
 * POPClientService.OnStart calls through P/Invoke. Linux has no Service Control Manager: here the
 * service is hosted by mono-service, so the status is accepted and TRUE returned.
 * Built into libadvapi32.so beside POPClient.exe, where Mono finds it for "advapi32.dll".
 */
int SetServiceStatus(void *handle, void *serviceStatus)
{
    (void)handle;
    (void)serviceStatus;
    return 1;
}
