/*
 * Starts the ApiServer.dll found under stubs/ApiServer/bin with dotnet on a free loopback port and
 * waits until that port accepts connections. It then has cert-sync trust the certificate file
 * whose path it gave the server, and on Dispose kills the process and deletes that file. xUnit
 * shares one instance with every test in the "api" collection, and the assembly attribute runs
 * tests one at a time, so tests that set the shared ServerRoot setting never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the API server stand-in on a free loopback port, has Mono trust its certificate, and
/// points the program's ServerRoot setting at it.
/// </summary>
public sealed class ApiServerFixture : IDisposable
{
    private readonly Process server;
    private readonly string certificate;

    public ApiServerFixture()
    {
        var root = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs one folder per pass until one holds stubs/ApiServer; TrimEnd drops a trailing
        // separator so GetDirectoryName yields the parent.
        while (!Directory.Exists(Path.Combine(root, "stubs", "ApiServer")))
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
        // With several builds present, the most recently written one wins; First throws if there
        // is none.
        var program = Directory.GetFiles(Path.Combine(root, "stubs", "ApiServer", "bin"), "ApiServer.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var port = FreePort();
        certificate = Path.Combine(Path.GetTempPath(), "veltetec-api-" + port + ".pem");
        Host = "localhost:" + port;

        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" {port} \"{certificate}\"") { UseShellExecute = false });
        // Polls every 200 ms and gives up after about 60 s, or as soon as the server process has
        // exited.
        for (var waited = 0; !Answers(port); waited += 200)
        {
            if (waited > 60000 || server.HasExited)
                throw new InvalidOperationException("The API server stand-in did not start");
            Thread.Sleep(200);
        }
        // Runs only once the server answers.
        using (var trust = Process.Start(new ProcessStartInfo("cert-sync", $"--quiet --user \"{certificate}\"") { UseShellExecute = false }))
            trust.WaitForExit();
    }

    public string Host { get; }

    /// <summary>
    /// Points the program at the stand-in again, as a test may have pointed it elsewhere.
    /// </summary>
    public Task<string> Connect()
    {
        Veltetec.Properties.Settings.Default.ServerRoot = Host;
        return ServerClient.GetInstance().InitializeAsync(true);
    }

    public static int FreePort()
    {
        // Port 0 lets the system choose; the port is released again before the caller binds it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static bool Answers(int port)
    {
        try
        {
            using (var client = new TcpClient())
                client.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        // Waiting for exit before deleting the certificate.
        server.Kill();
        server.WaitForExit();
        File.Delete(certificate);
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiServerFixture>
{
}
