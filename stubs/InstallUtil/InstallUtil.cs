// Stands in for the .NET Framework's installutil.exe as ServicesHelper runs it:
//   installutil /installtype=notransaction /action=install [/user=U /password=P | /SERVICEUSERNAME=U
//   /SERVICEPASSWORD=P] "service assembly"
// It installs the service the assembly's installer would: named after the assembly file, running
// as the /user or /SERVICEUSERNAME account (LocalSystem when none), stopped. The password is not
// kept, as the SCM keeps none readable. State: the Service Control Manager stand-in's key
// HKLM\SYSTEM\CurrentControlSet\Services\<name>. Exit code 0 when installed, 1 when not.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string assemblyPath = null;
            string account = "LocalSystem";
            foreach (string arg in args)
            {
                // An option is /name or /name=value; anything else (an absolute path here too) is
                // the assembly.
                Match option = Regex.Match(arg, @"^[/-](\w+)(?:=(.*))?$", RegexOptions.Singleline);
                if (!option.Success)
                {
                    assemblyPath = arg;
                }
                else if (option.Groups[1].Value.Equals("user", StringComparison.OrdinalIgnoreCase) || option.Groups[1].Value.Equals("SERVICEUSERNAME", StringComparison.OrdinalIgnoreCase))
                {
                    account = option.Groups[2].Value;
                }
            }
            try
            {
                // installutil loads the assembly: a missing file or one that is not an assembly fails.
                AssemblyName.GetAssemblyName(Path.GetFullPath(assemblyPath));
                string serviceName = Path.GetFileNameWithoutExtension(assemblyPath);
                using (RegistryKey services = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services"))
                {
                    if (services.OpenSubKey(serviceName) != null)
                    {
                        throw new InvalidOperationException("The specified service already exists");
                    }
                    using (RegistryKey service = services.CreateSubKey(serviceName))
                    {
                        service.SetValue("ServiceName", serviceName);
                        service.SetValue("Status", "Stopped");
                        service.SetValue("ImagePath", Path.GetFullPath(assemblyPath));
                        service.SetValue("ObjectName", account);
                    }
                }
                Console.WriteLine("installutil: installed service {0} running as {1}", serviceName, account);
                return 0;
            }
            catch (Exception exception)
            {
                Console.WriteLine("installutil: An exception occurred during the Install phase: {0}", exception.Message);
                return 1;
            }
        }
    }
}
