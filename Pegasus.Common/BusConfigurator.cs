/*
 * Builds a MassTransit bus over RabbitMQ and returns it for the caller to start. The host is set
 * first through the caller's callback. Then each engine module adds its endpoints, using the
 * shared Unity container.
 */
using MassTransit;
using MassTransit.RabbitMqTransport;
using Pegasus.Common.MessagingInterfaces;
using System;
using System.Collections.Generic;
using Unity;

namespace Pegasus.Common.MessagingExtensions.MassTransit
{
    public static class BusConfigurator
    {
        public static IBusControl ConfigureBus(IUnityContainer container, IList<IEngineModule> engineModules, string host,
            Action<IRabbitMqHostConfigurator> configure)
        {
            return Bus.Factory.CreateUsingRabbitMq(cfg =>
            {
                cfg.Host(host, configure);
                // Modules configure in list order, and all of them run after the host is set.
                foreach (var engineModule in engineModules)
                {
                    engineModule.Configure(cfg, container);
                }
            });
        }
    }
}
