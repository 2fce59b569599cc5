using MassTransit;
using Unity;

namespace Pegasus.Common.MessagingInterfaces
{
    // An engine adds its receive endpoints, resolving its consumers from the container.
    public interface IEngineModule
    {
        void Configure(IBusFactoryConfigurator configurator, IUnityContainer container);
    }
}
