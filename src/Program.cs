/*
 * Hands the Service Control Manager one POPClientService instance and blocks in ServiceBase.Run
 * while it runs.
 */
using System.ServiceProcess;

namespace POPClient
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new POPClientService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
