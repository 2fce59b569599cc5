/*
 * Publishes through the bus passed in, which acts as its endpoint provider.
 */
using MassTransit;
using MassTransit.Transports;

namespace Pegasus.Common.MessagingExtensions.MassTransit
{
    public class Publisher : PublishEndpoint
    {
        public Publisher(IBus bus) : base(bus)
        {
        }
    }
}
