/*
 * Checks that GenConfig gives an IP in the gateway's subnet under Mask, distinct from the gateway.
 */
using System.Linq;
using System.Net;
using Xunit;

public class ConsoleConfigTests
{
    private static uint Number(string address)
    {
        return IPAddress.Parse(address).GetAddressBytes().Aggregate(0u, (n, b) => n << 8 | b);
    }

    [Fact]
    public void TheConsoleGetsAnotherAddressInThisPcsSubnet()
    {
        ConsoleConfig.GenConfig();

        var mask = Number(ConsoleConfig.Mask);
        Assert.NotEqual(ConsoleConfig.Gateway, ConsoleConfig.IP);
        Assert.Equal(Number(ConsoleConfig.Gateway) & mask, Number(ConsoleConfig.IP) & mask);
        // Neither the subnet's own address nor its broadcast address.
        Assert.NotEqual(0u, Number(ConsoleConfig.IP) & ~mask);
        Assert.NotEqual(~mask, Number(ConsoleConfig.IP) & ~mask);
    }
}
