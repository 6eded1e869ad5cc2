using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Lantedor.Setup
{
    /// <summary>
    /// This interface is exposed as a COM class library.
    /// </summary>
    [ComVisible(true)]
    [Guid("D5F9016A-2685-4c8f-B7ED-36E037F0EF2F")]
    public interface IServicesHelper
    {
        /// <summary>
        /// Starts the specified service, and waits until it reaches the running state before returning
        /// </summary>
        void StartService(string serviceName, int timeoutSeconds);
        void StopService(string serviceName, int timeoutSeconds);
        void DeleteService(string serviceName, int timeoutSeconds);
        int  IsServiceRunning(string serviceName);
        void SetLogFilePath(string logFilePath);
        int InstallNETService(string NETFrameworkPath, string filePath, string serviceUsername, string servicePassword);
        int InstallNETService2(string NETFrameworkPath, string servicePath);
        int InstallNETServicePlanManager(string NETFrameworkPath, string servicePath, string serviceUsername, string servicePassword);
        int HasSQLServerServiceRunning(ref string outInstanceName);
    }
    /// <summary>
    /// This class implements the IServicesHelper interface
    /// </summary>
    [ComVisible(true)]
    [Guid("D0DB4523-59FC-4f11-9F4E-959B57530985")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ServicesHelper : IServicesHelper
    {
        /// <summary>
        /// Static, so one path is shared by every instance in the process.
        /// </summary>
        private static string s_installLogPath = string.Empty;

        #region IServicesHelper Members
        public void SetLogFilePath(string logFilePath)
        {
            s_installLogPath = logFilePath;
        }

        public int InstallNETService2(string NETFrameworkPath, string servicePath)
        {

            int serviceInstalled = 1;
            Log("Installing .NET Service: " + NETFrameworkPath + ", installutil.exe: " + servicePath);

            ProcessStartInfo installUtilInfo = new ProcessStartInfo();
            installUtilInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The shell-execute start that ProcessStartInfo uses by default looks for the relative
            // FileName in WorkingDirectory, so NETFrameworkPath must be the folder that holds
            // installutil.exe.
            installUtilInfo.WorkingDirectory = NETFrameworkPath;
            installUtilInfo.FileName = "installutil.exe";
            installUtilInfo.Arguments = "/installtype=notransaction /action=install  \"" + EscapeArgument(servicePath) + "\"";

            Process InstallServiceProcess = System.Diagnostics.Process.Start(installUtilInfo);
            // Blocks with no timeout until installutil exits.
            InstallServiceProcess.WaitForExit();

            // A nonzero exit code returns 0; anything else returns 1.
            if(InstallServiceProcess.ExitCode != 0)
            {
                 Log("failed to install service");
                 serviceInstalled = 0;
            }

            return serviceInstalled;
        }

        public int InstallNETServicePlanManager(string NETFrameworkPath, string servicePath, string serviceUsername, string servicePassword)
        {

            int serviceInstalled = 1;
            // Trim throws on null, so both credentials must be non-null. Only NUL characters at
            // either end are removed, and other whitespace is kept.
            serviceUsername = serviceUsername.Trim(new char[] {(char) 0});
            servicePassword = servicePassword.Trim(new char[] {(char) 0});

            // Only the username is logged; the password is kept out of the log.
            Log("Installing .NET Service: " + NETFrameworkPath + ", installutil.exe: " + servicePath + " with username: "+ serviceUsername);

            ProcessStartInfo installUtilInfo = new ProcessStartInfo();
            installUtilInfo.WindowStyle = ProcessWindowStyle.Hidden;
            installUtilInfo.WorkingDirectory = NETFrameworkPath;
            installUtilInfo.FileName = "installutil.exe";
            // installutil hands the /user and /password switches to the installer's context
            // parameters. The service's own installer decides what they do.
            installUtilInfo.Arguments = "/installtype=notransaction /action=install /user=\"" + EscapeArgument(serviceUsername) + "\" /password=\"" + EscapeArgument(servicePassword) + "\" \"" + EscapeArgument(servicePath) + "\"";

            Process InstallServiceProcess = System.Diagnostics.Process.Start(installUtilInfo);
            InstallServiceProcess.WaitForExit();

            if(InstallServiceProcess.ExitCode != 0 )
            {
                Log("fail to install service");
                serviceInstalled = 0;
            }

            return serviceInstalled;
        }

        public int InstallNETService(string NETFrameworkPath, string servicePath, string serviceUsername, string servicePassword)
        {

            int serviceInstalled = 1;
            serviceUsername = serviceUsername.Trim(new char[] { (char)0 });
            servicePassword = servicePassword.Trim(new char[] { (char)0 });

            Log("Installing .NET Service: " + NETFrameworkPath + ", installutil.exe: " +servicePath  + " with username: " + serviceUsername);


            ProcessStartInfo installUtilInfo = new ProcessStartInfo();
            installUtilInfo.WindowStyle = ProcessWindowStyle.Hidden;
            installUtilInfo.WorkingDirectory = NETFrameworkPath;
            installUtilInfo.FileName = "installutil.exe";
            // These switch names differ from the ones in InstallNETServicePlanManager. They only
            // take effect if the service's installer reads SERVICEUSERNAME and SERVICEPASSWORD.
            installUtilInfo.Arguments = "/installtype=notransaction /action=install /SERVICEUSERNAME=\"" + EscapeArgument(serviceUsername) + "\" /SERVICEPASSWORD=\"" + EscapeArgument(servicePassword) + "\" \"" + EscapeArgument(servicePath) + "\"";

            Process InstallServiceProcess = System.Diagnostics.Process.Start(installUtilInfo);
            InstallServiceProcess.WaitForExit();

            if (InstallServiceProcess.ExitCode != 0) 
            {
                Log("fail to install service");
                serviceInstalled = 0;
            }

            return serviceInstalled;
        }

        /// <summary>
        /// Returns 1 only when the service is installed and Running. Not installed, stopped and
        /// pending states all return 0.
        /// </summary>
        public int IsServiceRunning(string serviceName)
        {
            int isServiceRunning = 0;
            if (IsServiceInstalled(serviceName))
            {
                ServiceController serviceController = new ServiceController(serviceName);
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    isServiceRunning = 1;
                }
            }
            else
            {
                Log("The service is not installed");
            }
            return isServiceRunning;
        }

        public void StartService(string serviceName, int timeoutSeconds)
        {
            Log("Starting service called with service name: " + serviceName);
            // A service that is not installed logs "not installed" here and again at the next
            // check.
            if (IsServiceRunning(serviceName) == 1)
            {
                Log("The service is already running");
                return;
            }

            if (!IsServiceInstalled(serviceName))
            {
                Log("The service is not installed");
                return;
            }
            Log("Starting service " + serviceName);
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);

                service.Start();
                // If the service does not reach Running within the timeout, WaitForStatus throws.
                // That error and any other are only logged, so the caller never sees a failure.
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception exception)
            {
                Log("An error has occurred while trying to start the service: " + exception.Message);
            }
        }

        public void StopService(string serviceName, int timeoutSeconds)
        {
            Log("Stopping service " + serviceName);

            if (!IsServiceInstalled(serviceName))
            {
                Log("The service is not installed");
                return;
            }
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Win32Exception win32Exception)
            {
                Log("System.ComponentModel.Win32Exception: " + win32Exception.Message);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                Log("System.InvalidOperationException: " + invalidOperationException.Message);
            }
            catch (InvalidEnumArgumentException invalidEnumArgumentException)
            {
                Log("System.ComponentModel.InvalidEnumArgumentException: " + invalidEnumArgumentException.Message);
            }
            catch (System.ServiceProcess.TimeoutException timeoutException)
            {
                Log("System.ServiceProcess.TimeoutException: " + timeoutException.Message);
            }
            catch (Exception exception)
            {
                Log("An error has occurred while trying to stop the service: " + exception.Message);
            }
        }

        public void DeleteService(string serviceName, int timeoutSeconds)
        {
            Log("Deleting service " + serviceName);

            if (!IsServiceInstalled(serviceName))
            {
                Log("The service is not installed");
                return;
            }

            // Stops the service first, because Windows only marks a running service for deletion
            // and removes it once it stops.
            StopService(serviceName, timeoutSeconds);

            Process cmd = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.Arguments = "delete \"" + EscapeArgument(serviceName) + "\"";
            string systemFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            // Uses the full path in the system folder rather than relying on PATH to locate
            // sc.exe.
            startInfo.FileName = Path.Combine(systemFolder,"sc.exe" );
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Log("SC Command is located at: " + startInfo.FileName);
            cmd.StartInfo = startInfo;
            cmd.Start();
            cmd.WaitForExit();            
        }
        #endregion

        #region private members

        /// <summary>
        /// Compares against the service key name, not the display name, with a case-sensitive
        /// match.
        /// </summary>
        private bool IsServiceInstalled(string serviceName)
	    {
            ServiceController[] services = ServiceController.GetServices();
            
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
		}

        private static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Doubles any backslashes that sit before a quote and escapes the quote, so Windows
            // argument parsing keeps it literal. For example, a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Doubles trailing backslashes so the closing quote the caller appends is not escaped.
            // For example, C:\dir\ becomes C:\dir\\. A null value passes through, and
            // concatenating null yields an empty string.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        #endregion

        /// <summary>
        /// Is called by the SQL Server detection code
        /// </summary>
        /// <param name="outInstanceName">Returned containing the SQL Server instance name</param>
        /// <returns>1 if SQL Server service is running, 0 otherwise</returns>
        public int HasSQLServerServiceRunning(ref string outInstanceName)
        {
            Log("HasSQLServerServiceRunning called");

            int hasRunningSqlServerService = 0;

            const string defaultInstanceName = "MSSQLSERVER";
            const string namedInstanceName = "MSSQL$";

            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController service in services)
            {
                // Matches the default instance, MSSQLSERVER, and named instances such as
                // MSSQL$SQLEXPRESS. The first running match wins.
                if (service.ServiceName.Contains(defaultInstanceName) || service.ServiceName.Contains(namedInstanceName))
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        hasRunningSqlServerService = 1;

                        if (service.ServiceName.Contains(defaultInstanceName))
                        {
                            outInstanceName = service.ServiceName;
                        }
                        else
                        {
                            // This is the length of "MSSQL$". For example, MSSQL$SQLEXPRESS gives
                            // SQLEXPRESS.
                            const int namedInstancePrefixLength = 6;
                            outInstanceName = service.ServiceName.Substring(namedInstancePrefixLength);
                        }

                        break;
                    }
                }
            }

            // When no instance is running, outInstanceName keeps whatever value the caller passed
            // in.
            Log("instance name is " + outInstanceName);
            return hasRunningSqlServerService;
        }

       private static void Log(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(s_installLogPath))
                {
                    // An empty path falls back to ServicesHelper.InstallLog beside this assembly.
                    s_installLogPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ServicesHelper.InstallLog");
                }

                // The timestamp uses the current culture's short date and long time formats.
                File.AppendAllText(s_installLogPath, string.Format("{0} {1}: {2}{3}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), message ?? string.Empty, Environment.NewLine));
            }
            catch
            {
            }
        }
    }
}
