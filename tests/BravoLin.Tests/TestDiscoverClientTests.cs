/*
 * Checks that TestDiscoverClient raises DeviceResponseReceivedEvent only after a discovery poll,
 * with five StandardDevice responses for each poll.
 */
using BravoLin.Models;
using BravoLin.Services;
using System.Collections.Concurrent;
using Xunit;

namespace BravoLin.Tests;

public class TestDiscoverClientTests
{
    [Fact]
    public void EachPollBringsFiveExampleStandardDevices()
    {
        TestDiscoverClient client = new TestDiscoverClient();
        ConcurrentQueue<Device> devices = new ConcurrentQueue<Device>();
        client.DeviceResponseReceivedEvent += devices.Enqueue;
        client.Activate();

        Thread.Sleep(1500);
        Assert.Empty(devices);

        client.SendDiscoveryPollMessage();
        Assert.True(SpinWait.SpinUntil(() => devices.Count == 5, 5000));
        // Waits after reaching five so that any late sixth response would fail the next assert.
        Thread.Sleep(1500);
        Assert.Equal(5, devices.Count);
        Assert.All(devices, d => Assert.IsType<StandardDevice>(d));

        client.SendDiscoveryPollMessage();
        // The queue is never cleared, so the second poll raises the count from five to ten.
        Assert.True(SpinWait.SpinUntil(() => devices.Count == 10, 5000));
    }
}
