using System.Net;
using System.Net.Sockets;

/// <summary>
/// The program's stored state. One instance, reached by GetInstance().
/// </summary>
public class SettingsStore
{
    private static SettingsStore instance;
    private Veltetec.Model.Configuration configuration;
    private int servicePort;

    public static SettingsStore GetInstance()
    {
        if (instance == null)
            instance = new SettingsStore();
        return instance;
    }

    /// <summary>
    /// The configuration, loaded from its file on first use and shared afterwards, so changes made
    /// through it are what Configuration.Save writes.
    /// </summary>
    public Veltetec.Model.Configuration GetConfiguration()
    {
        if (configuration == null)
            configuration = Veltetec.Model.Configuration.Load();
        return configuration;
    }

    /// <summary>
    /// The local port handed to the service for its statistics: a free loopback port, chosen on
    /// first read and kept for this run.
    /// </summary>
    public int ServicePort
    {
        get
        {
            if (servicePort == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                servicePort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            return servicePort;
        }
    }
}
