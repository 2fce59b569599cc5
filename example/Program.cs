/*
 * An example service that answers each Ping with a Pong carrying the same text. Main hands
 * ExampleService to the service helper and returns the helper's exit code. On start, the service
 * runs the base engines, builds its bus with the ping engine and then starts it. The ping engine's
 * endpoint gets a PingConsumer from the container, which logs the message and publishes the Pong.
 */
using MassTransit;
using Microsoft.Extensions.Logging;
using Pegasus.Backend.Services.BaseServer;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;
using System.Threading.Tasks;
using Unity;

namespace Pegasus.Backend.Services.Example
{
    public static class Program
    {
        public static int Main()
        {
            return new ServiceHelper().RunService<ExampleService>();
        }
    }

    public class ExampleService : BaseService
    {
        protected override void RegisterAndRunEngines()
        {
            base.RegisterAndRunEngines();
            ConfigureBusControlWithRetry(new IEngineModule[] { new PingEngineModule() });
            StartBusControlWithRetry();
        }
    }

    public class PingEngineModule : IEngineModule
    {
        public void Configure(IBusFactoryConfigurator configurator, IUnityContainer container)
        {
            // The factory calls Resolve per message, so IPublishEndpoint must be registered in the
            // container by consume time or Resolve throws.
            configurator.ReceiveEndpoint("example-ping", e => e.Consumer(() => container.Resolve<PingConsumer>()));
        }
    }

    public class PingConsumer : IConsumer<Ping>
    {
        private readonly IPublishEndpoint _publisher;

        public PingConsumer(IPublishEndpoint publisher)
        {
            _publisher = publisher;
        }

        public Task Consume(ConsumeContext<Ping> context)
        {
            CommonLogger.GetCurrent<PingConsumer>().LogInformation("Ping: {Text}", context.Message.Text);
            // Returning the publish task means a failed publish fails the consume.
            return _publisher.Publish(new Pong { Text = context.Message.Text });
        }
    }

    public class Ping
    {
        public string Text { get; set; }
    }

    public class Pong
    {
        public string Text { get; set; }
    }
}
