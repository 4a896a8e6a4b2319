/*
 * Wraps the Windows service manager for a single named service. It checks whether the name is
 * installed, creates the service through sc.exe with automatic start and then starts it, and
 * reports its state. ServiceState mirrors ServiceControllerStatus and adds NotFound for names that
 * are not installed and Unknown for anything unmatched.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace UstickServices
{
    public enum ServiceState
    {
        Unknown,
        NotFound,
        Stop,
        Run,
        Stopping,
        Starting,
        Pausing,
        Pause,
        Continuing
    }

    /// <summary>
    /// Windows' service manager: installs (sc.exe create), queries and starts a service.
    /// </summary>
    public class ServiceInstaller
    {
        public bool ServiceIsInstalled(string name)
        {
            // Service names are matched without regard to case, as the service manager treats
            // them.
            return ServiceController.GetServices().Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public void InstallAndStart(string name, string displayName, string path)
        {
            // sc.exe expects a space after each "option=" and quoted values. Its exit code is not
            // examined, so a create that did not happen shows up when StartService cannot open the
            // service.
            Process sc = Process.Start("sc.exe", "create \"" + name + "\" binPath= \"" + path + "\" DisplayName= \"" + displayName + "\" start= auto");
            // Waiting for sc.exe to exit ensures the service is registered before the start is
            // attempted.
            sc.WaitForExit();
            StartService(name);
        }

        public ServiceState GetServiceStatus(string name)
        {
            // This check comes first because reading Status on a service that does not exist
            // throws.
            if (!ServiceIsInstalled(name)) return ServiceState.NotFound;
            using (ServiceController service = new ServiceController(name))
            {
                switch (service.Status)
                {
                    case ServiceControllerStatus.Stopped: return ServiceState.Stop;
                    case ServiceControllerStatus.Running: return ServiceState.Run;
                    case ServiceControllerStatus.StopPending: return ServiceState.Stopping;
                    case ServiceControllerStatus.StartPending: return ServiceState.Starting;
                    case ServiceControllerStatus.PausePending: return ServiceState.Pausing;
                    case ServiceControllerStatus.Paused: return ServiceState.Pause;
                    case ServiceControllerStatus.ContinuePending: return ServiceState.Continuing;
                    default: return ServiceState.Unknown;
                }
            }
        }

        public void StartService(string name)
        {
            using (ServiceController service = new ServiceController(name))
            {
                service.Start();
                // WaitForStatus throws a TimeoutException if the service is not running within 10
                // seconds. Start throws if the service is already running.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
            }
        }
    }
}
