/*
 * Hosts a message-bus service. Start retries RegisterAndRunEngines, which stops any earlier bus
 * and builds a fresh Unity container with a logger and a singleton publisher. ConfigureBusControl
 * then builds the bus against the local broker over that container and registers the bus back into
 * it, and StartBusControlWithRetry starts it. The steps must run in that order, because
 * _container, _logger and _bus are shared fields set by the earlier ones. Stop stops the bus under
 * its own retry and then disposes the container.
 */
using MassTransit;
using MassTransit.RabbitMqTransport;
using Microsoft.Extensions.Logging;
using PasswordManagementClient;
using Pegasus.Common.Constants;
using Pegasus.Common.MessagingExtensions.MassTransit;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Security;
using Topshelf;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Pegasus.Backend.Services.BaseServer
{
    public class BaseService : ServiceControl
    {
        protected int StopSeconds = 30;
        /// <summary>
        /// Limit in seconds for a single bus start. ServiceHelper's 1200 s start timeout leaves
        /// room for three of these.
        /// </summary>
        protected int StartSeconds = 360;
        protected ILogger _logger;
        protected IBusControl _bus;
        protected IUnityContainer _container;

        public virtual string ServiceName { get; }

        public virtual bool Start(HostControl hostControl)
        {
            var maxRetryCount = 3;
            var minRetryInterval = TimeSpan.FromSeconds(10);
            try
            {
                // RegisterAndRunEngines first stops the old bus and disposes the old container, so
                // each retried attempt starts from a clean state.
                RetryActor.Do(RegisterAndRunEngines, minRetryInterval, maxRetryCount);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to start bus control. Error: {ex.Message}");
                throw;
            }
        }

        public virtual bool Stop(HostControl hostControl)
        {
            var maxRetryCount = 3;
            var minRetryInterval = TimeSpan.FromSeconds(5);
            try
            {
                RetryActor.Do(() =>
                {
                    _bus?.Stop(TimeSpan.FromSeconds(StopSeconds));
                }, minRetryInterval, maxRetryCount);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to stop bus control. Error: {ex.Message}");
                throw;
            }
            // This runs only after the bus has stopped, because a stop failure rethrows before
            // reaching here.
            _container.Dispose();
            return true;
        }

        protected virtual void RegisterAndRunEngines()
        {
            // The null-conditional calls let the first run pass through, when neither field is set
            // yet.
            _bus?.Stop(TimeSpan.FromSeconds(StopSeconds));
            _container?.Dispose();
            _container = new UnityContainer();
            _logger = CommonLogger.GetCurrent<BaseService>();
            // Everything that resolves IPublishEndpoint from this container shares one Publisher
            // instance.
            _container.RegisterType<IPublishEndpoint, Publisher>(new ContainerControlledLifetimeManager());
        }

        protected void ConfigureBusControlWithRetry(IList<IEngineModule> engineModules)
        {
            try
            {
                RetryActor.Do(() => ConfigureBusControl(engineModules));
                _logger.LogInformation("Configure bus control with password service successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to configure bus control with password service. Error: {ex.Message}");
                throw;
            }
        }

        protected void ConfigureBusControl(IList<IEngineModule> engineModules)
        {
            _bus = BusConfigurator.ConfigureBus(_container, engineModules, "localhost", h =>
            {
                h.Username("pegasususer");
                using (var client = new PasswordManagementClient.PasswordManagementClient())
                {
                    // The password is fetched and decrypted inside the host callback, and the
                    // client is disposed as soon as it has been used.
                    h.Password(MqConstants.Password("localhost", client).Decrypt());
                }
            });
            _container.RegisterInstance(_bus);
            // The bus is registered under both the concrete type and IBus, so resolving either one
            // returns this same bus.
            _container.RegisterInstance<IBus>(_bus);
        }

        protected void StartBusControlWithRetry()
        {
            try
            {
                // This makes a single attempt bounded by StartSeconds, and any repeat comes only
                // from an enclosing retry.
                _bus.Start(TimeSpan.FromSeconds(StartSeconds));
                _logger.LogInformation("Start RabbitMQ bus control successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to start RabbitMQ bus control. Error: {ex.Message}");
                throw;
            }
        }
    }
}
