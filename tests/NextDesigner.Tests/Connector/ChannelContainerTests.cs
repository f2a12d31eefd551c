/*
 * Checks that ChannelContainer hands 200 integers to its DataAdded handler in the order they were
 * added, and that IsComplete finishes only after Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connector.Containers;
using Xunit;

namespace NextDesigner.Tests.Connector
{
    public class ChannelContainerTests
    {
        [Fact]
        public async Task Run_DeliversEveryItemInOrderAndCompletesOnStop()
        {
            using var container = new ChannelContainer<int>();
            var received = new List<int>();
            container.DataAdded += (sender, e) => received.Add(e.Data);
            container.Run();

            foreach (int item in Enumerable.Range(0, 200))
                await container.AddData(item);
            // Adding items never completes the container; only Stop does, and WaitAsync's 10 s
            // limit turns a hang into a timeout failure.
            Assert.False(container.IsComplete.IsCompleted);
            container.Stop();
            await container.IsComplete.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(Enumerable.Range(0, 200), received);
        }
    }
}
