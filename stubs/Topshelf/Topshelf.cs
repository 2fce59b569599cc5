// Stand-in for Topshelf, which no registry here serves: only the members that the services call.
// Run starts the service in this console and stops it on Ctrl+C. There is no Windows service
// manager here, so the service settings (dependencies, timeouts, recovery, assembly info) are
// taken and not used.
using System;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        ServiceControlFailed = 1
    }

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
            configure(host);
            return host.Run();
        }
    }

    public class HostConfigurator : HostControl
    {
        private Func<HostConfigurator, ServiceControl> _factory;
        private Action<HostControl> _beforeStart, _afterStart, _beforeStop, _afterStop;
        private Action<Exception> _onException;

        public void UseAssemblyInfoForServiceInfo() { }
        public void DependsOn(string serviceName) { }
        public void SetStartTimeout(TimeSpan timeout) { }
        public void SetStopTimeout(TimeSpan timeout) { }
        public void EnableServiceRecovery(Action<HostConfigurator> configure) => configure(this);
        public void RestartService(int delayInMinutes) { }
        public void OnCrashOnly() { }
        public void SetResetPeriod(int days) { }

        public void OnException(Action<Exception> callback) => _onException = callback;
        public void BeforeStartingService(Action<HostControl> callback) => _beforeStart = callback;
        public void AfterStartingService(Action<HostControl> callback) => _afterStart = callback;
        public void BeforeStoppingService(Action<HostControl> callback) => _beforeStop = callback;
        public void AfterStoppingService(Action<HostControl> callback) => _afterStop = callback;

        public void Service<T>(Func<HostConfigurator, T> factory, Action<HostConfigurator> configure)
            where T : class, ServiceControl
        {
            _factory = factory;
            configure(this);
        }

        internal TopshelfExitCode Run()
        {
            try
            {
                var service = _factory(this);
                _beforeStart?.Invoke(this);
                service.Start(this);
                _afterStart?.Invoke(this);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
                _beforeStop?.Invoke(this);
                service.Stop(this);
                _afterStop?.Invoke(this);
                return TopshelfExitCode.Ok;
            }
            catch (Exception ex)
            {
                _onException?.Invoke(ex);
                return TopshelfExitCode.ServiceControlFailed;
            }
        }
    }
}
