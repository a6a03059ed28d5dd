using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

[Collection("api")]
public class PingMonitorTests
{
    private readonly ApiServerFixture api;

    public PingMonitorTests(ApiServerFixture api)
    {
        this.api = api;
    }

    [Fact]
    public void PingingLoopbackSucceeds()
    {
        var monitor = new PingMonitor();
        // Before any ping neither figure divides by zero.
        Assert.Equal(0, monitor.GetFailureRate());
        Assert.Equal(0, monitor.GetAverageLatency());

        monitor.Ping("127.0.0.1");

        Assert.Equal(0, monitor.GetFailureRate());
        Assert.True(monitor.GetAverageLatency() < 999);
    }

    [Fact]
    public void OnlyTheLastFiveSamplesAverageTruncated()
    {
        // Samples go in as Ping records them; a failure under Mono cannot be had on loopback.
        var monitor = new PingMonitor();
        var record = typeof(PingMonitor).GetMethod("Record", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var sample in new long[] { 10, 20, 25 })
            record.Invoke(monitor, new object[] { sample });
        Assert.Equal(18, monitor.GetAverageLatency());

        foreach (var sample in new long[] { 100, 100, 100 })
            record.Invoke(monitor, new object[] { sample });
        Assert.Equal((20 + 25 + 300) / 5, monitor.GetAverageLatency());
    }

    [Fact]
    public async Task PingAllPingsTheHostsTheServerResolves()
    {
        await api.Connect();
        var local = new PingResult { Host = "localhost" };
        var unknown = new PingResult { Host = "nothing-here.invalid", Region = "before", PingText = "before" };
        // Mono completes a ping of an IPv6 address without a reply.
        var noReply = new PingResult { Host = "::1" };

        var pinging = PingMonitor.PingAllAsync(new List<PingResult> { local, unknown, noReply }, "[\"localhost\",\"nothing-here.invalid\",\"::1\"]");
        // A handler that throws leaves its ping's task, and so this one, pending.
        Assert.Same(pinging, await Task.WhenAny(pinging, Task.Delay(10000)));
        await pinging;

        Assert.Equal("127.0.0.1", local.Region);
        Assert.Equal(local.Latency.ToString(), local.PingText);
        Assert.Equal("before", unknown.Region);
        Assert.Equal("before", unknown.PingText);
        Assert.Equal(999, noReply.Latency);
        Assert.Equal("Timeout", noReply.PingText);
    }
}
