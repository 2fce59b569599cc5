// Stand-in for Topshelf, which no registry here serves: Run starts the service in the console and
// stops it on Ctrl+C. With no Windows service manager here, the service settings (dependencies,
// timeouts, recovery, assembly info) are taken and not used.
using System;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        ServiceControlFailed = 1
    }

    /// <summary>
    /// Empty in this stub, unlike Topshelf, whose HostControl lets a service stop or restart its
    /// host and ask for more time.
    /// </summary>
    public interface HostControl
    {
    }

    public interface ServiceControl
    {
        bool Start(HostControl hostControl);

        bool Stop(HostControl hostControl);
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            try
            {
                configure(host);
                var service = host.Factory(host);
                host.BeforeStart(host);
                // The stub ignores Start's result, so a service that returns false keeps waiting
                // for Ctrl+C. Topshelf treats false as a failed start and exits with an error
                // code.
                service.Start(host);
                host.AfterStart(host);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
                host.BeforeStop(host);
                service.Stop(host);
                host.AfterStop(host);
                return TopshelfExitCode.Ok;
            }
            catch (Exception ex)
            {
                host.ExceptionHandler?.Invoke(ex);
                return TopshelfExitCode.ServiceControlFailed;
            }
        }
    }

    public class HostConfigurator : HostControl
    {
        internal Func<HostConfigurator, ServiceControl> Factory;
        internal Action<HostControl> BeforeStart, AfterStart, BeforeStop, AfterStop;
        internal Action<Exception> ExceptionHandler;

        public void UseAssemblyInfoForServiceInfo() { }
        public void DependsOn(string serviceName) { }
        public void SetStartTimeout(TimeSpan timeout) { }
        public void SetStopTimeout(TimeSpan timeout) { }
        public void EnableServiceRecovery(Action<HostConfigurator> configure) => configure(this);
        public void RestartService(int delayInMinutes) { }
        public void OnCrashOnly() { }
        public void SetResetPeriod(int days) { }
        public void OnException(Action<Exception> callback) => ExceptionHandler = callback;
        public void BeforeStartingService(Action<HostControl> callback) => BeforeStart = callback;
        public void AfterStartingService(Action<HostControl> callback) => AfterStart = callback;
        public void BeforeStoppingService(Action<HostControl> callback) => BeforeStop = callback;
        public void AfterStoppingService(Action<HostControl> callback) => AfterStop = callback;

        public void Service<T>(Func<HostConfigurator, T> factory, Action<HostConfigurator> configure)
            where T : class, ServiceControl
        {
            Factory = factory;
            configure(this);
        }
    }
}
