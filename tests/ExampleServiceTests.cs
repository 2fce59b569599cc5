/*
 * Tests the example service end to end and RetryActor on its own. The first test starts the
 * service, publishes a Ping through the container and waits for the Pong. The second test unsets
 * the MQ password so that startup fails.
 */
using MassTransit;
using Pegasus.Backend.Services.BaseServer;
using Pegasus.Common.Utilities;
using System;
using System.Threading.Tasks;
using Unity;
using Xunit;

namespace Pegasus.Backend.Services.Example.Tests
{
    // One class, so the test that unsets the password runs beside no other.
    public class ExampleServiceTests
    {
        /// <summary>
        /// Exposes the base service's bus and container so the test can attach an endpoint and
        /// resolve the publisher.
        /// </summary>
        private class TestService : ExampleService
        {
            public IBusControl Bus => _bus;
            public IUnityContainer Container => _container;
        }

        [Fact]
        public async Task PingPublishedThroughTheContainerComesBackAsPong()
        {
            var service = new TestService();
            Assert.True(service.Start(null));
            try
            {
                // With RunContinuationsAsynchronously, the awaiting test does not continue on the
                // bus thread inside the handler.
                var pong = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Awaiting Ready binds the temporary queue before the Ping goes out, so the Pong
                // cannot be published unheard.
                await service.Bus.ConnectReceiveEndpoint(e => e.Handler<Pong>(context =>
                {
                    pong.TrySetResult(context.Message.Text);
                    return Task.CompletedTask;
                })).Ready;
                await service.Container.Resolve<IPublishEndpoint>().Publish(new Ping { Text = "hello" });
                // WaitAsync throws TimeoutException if no Pong arrives within 30 seconds.
                Assert.Equal("hello", await pong.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                Assert.True(service.Stop(null));
            }
        }

        [Fact]
        public void RunServiceFailsWithoutPassword()
        {
            var password = Environment.GetEnvironmentVariable("MQ_PASSWORD_localhost");
            // The stub client throws when this variable is missing, so startup should fail. The
            // finally block restores the old value for the other tests.
            Environment.SetEnvironmentVariable("MQ_PASSWORD_localhost", null);
            try
            {
                Assert.NotEqual(0, new ServiceHelper().RunService<ExampleService>());
            }
            finally
            {
                Environment.SetEnvironmentVariable("MQ_PASSWORD_localhost", password);
            }
        }

        [Fact]
        public void RetryActorRetriesAndRethrowsTheLastFailure()
        {
            var runs = 0;
            RetryActor.Do(() =>
            {
                if (++runs < 3) throw new InvalidOperationException();
            });
            Assert.Equal(3, runs);

            runs = 0;
            var failure = Assert.Throws<InvalidOperationException>(
                () => RetryActor.Do(() => throw new InvalidOperationException($"attempt {++runs}"), TimeSpan.Zero, 2));
            Assert.Equal("attempt 2", failure.Message);
        }
    }
}
