using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

/// <summary>
/// A plain http listener on loopback that answers each request with the status, body and
/// Authorization header it is given, and keeps what it was asked.
/// </summary>
public sealed class LoopbackListener : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    public LoopbackListener(int status, string body = "{}", string authorization = null)
    {
        Url = "http://127.0.0.1:" + ApiServerFixture.FreePort() + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream))
                    Requests.Add(Tuple.Create(context.Request, reader.ReadToEnd()));
                context.Response.StatusCode = status;
                if (authorization != null)
                    context.Response.AddHeader("Authorization", authorization);
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
    }

    public string Url { get; }

    /// <summary>Each request with its body.</summary>
    public List<Tuple<HttpListenerRequest, string>> Requests { get; } = new List<Tuple<HttpListenerRequest, string>>();

    public void Dispose()
    {
        listener.Close();
    }
}
