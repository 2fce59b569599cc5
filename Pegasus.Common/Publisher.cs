using MassTransit;
using MassTransit.Transports;

namespace Pegasus.Common.MessagingExtensions.MassTransit
{
    /// <summary>
    /// Publishes through the bus that the container holds.
    /// </summary>
    public class Publisher : PublishEndpoint
    {
        public Publisher(IBus bus) : base(bus)
        {
        }
    }
}
