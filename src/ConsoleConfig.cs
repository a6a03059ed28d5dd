using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
/// Addresses for a game console routed through this PC: this PC is the console's gateway, and the
/// console takes another address in the subnet of this PC's active adapter.
/// </summary>
public static class ConsoleConfig
{
    public static string IP { get; private set; }
    public static string Gateway { get; private set; }
    public static string Mask { get; private set; }

    public static void GenConfig()
    {
        // The active adapter is the one that is up and, preferably, has a default gateway.
        var address = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Count > 0)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork);

        uint host = ToNumber(address.Address), mask = ToNumber(address.IPv4Mask);
        uint network = host & mask, broadcast = network | ~mask;
        if (broadcast - network < 3)
            throw new InvalidOperationException("The subnet of " + address.Address + " has no address left for a console");

        // The highest usable address of the subnet, or the one below it when that is this PC.
        uint console = broadcast - 1 == host ? broadcast - 2 : broadcast - 1;
        Gateway = address.Address.ToString();
        Mask = address.IPv4Mask.ToString();
        IP = ToAddress(console).ToString();
    }

    private static uint ToNumber(IPAddress address)
    {
        var b = address.GetAddressBytes();
        return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
    }

    private static IPAddress ToAddress(uint number)
    {
        return new IPAddress(new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number });
    }
}
