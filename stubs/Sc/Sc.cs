// Stands in for Windows' sc.exe, the one command ServicesHelper runs: sc delete NAME. It removes
// the service's key from the Service Control Manager stand-in (HKLM\SYSTEM\CurrentControlSet\
// Services\<name>); a service that is still running or pending is only marked (DeleteFlag = 1)
// and goes when it stops, as the SCM does. Exit code 0, or 1060 when no such service exists.
using System;
using Microsoft.Win32;

namespace Sc
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !args[0].Equals("delete", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("usage: sc delete NAME");
                return 1;
            }
            using (RegistryKey services = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services"))
            {
                string status;
                using (RegistryKey service = services.OpenSubKey(args[1], true))
                {
                    if (service == null)
                    {
                        Console.WriteLine("[SC] OpenService FAILED 1060:\n\nThe specified service does not exist as an installed service.");
                        return 1060;
                    }
                    status = (string)service.GetValue("Status", "Stopped");
                    if (status != "Stopped")
                    {
                        service.SetValue("DeleteFlag", 1);
                    }
                }
                if (status == "Stopped")
                {
                    services.DeleteSubKeyTree(args[1]);
                }
            }
            Console.WriteLine("[SC] DeleteService SUCCESS");
            return 0;
        }
    }
}
