/*
 * Runs a BaseService subclass as a Topshelf-hosted Windows service and returns Topshelf's exit
 * code as an int. It sets up Serilog logging, the services this one depends on, lifecycle log
 * lines, start and stop timeouts, and crash recovery.
 */
using Serilog;
using Pegasus.Common.Utilities;
using System;
using Topshelf;

namespace Pegasus.Backend.Services.BaseServer
{
    public class ServiceHelper
    {
        public int RunService<T>() where T : BaseService
        {
            return (int)HostFactory.Run(x =>
            {
                CommonLogger.SetupForSerilog();
                x.UseAssemblyInfoForServiceInfo();
                // The service starts only after these two named services.
                x.DependsOn("MariaDB");
                x.DependsOn("BrimerelPasswordManagementEngine");
                x.Service<BaseService>(settings =>
                {
                    // Topshelf calls this factory to build the service, and CreateInstance needs T
                    // to have a public parameterless constructor.
                    return Activator.CreateInstance<T>();
                }, s =>
                {
                    s.BeforeStartingService(ctx =>
                    {
                        Log.Information("Before start");
                    });
                    s.AfterStartingService(ctx =>
                    {
                        Log.Information("After start");
                    });
                    s.BeforeStoppingService(ctx =>
                    {
                        Log.Information("Before Stop");
                    });
                    s.AfterStoppingService(ctx =>
                    {
                        Log.Information("After Stop");
                    });
                });

                // Room for three 360 s bus start attempts.
                x.SetStartTimeout(TimeSpan.FromSeconds(1200));
                // Three stop waits of 30 s each take 90 s, which fits inside this 120 s limit.
                x.SetStopTimeout(TimeSpan.FromSeconds(120));

                x.EnableServiceRecovery(r =>
                {
                    // After a crash, the service restarts following a 3-minute delay, and the
                    // failure count resets after 2 days.
                    r.RestartService(3);
                    r.OnCrashOnly();
                    r.SetResetPeriod(2);
                });

                x.OnException(e =>
                {
                    Log.Error(e, "Something went wrong. " + e.Message);
                });
            });
        }
    }
}
