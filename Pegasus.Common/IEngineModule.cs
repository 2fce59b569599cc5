using MassTransit;
using Unity;

namespace Pegasus.Common.MessagingInterfaces
{
    /// <summary>
    /// An engine adds its receive endpoints to the bus, resolving its consumers from the container.
    /// </summary>
    public interface IEngineModule
    {
        void Configure(IBusFactoryConfigurator configurator, IUnityContainer container);
    }
}
