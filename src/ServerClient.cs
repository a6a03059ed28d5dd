/*
 * Sends the client's JSON requests to a server host that is picked at run time and keeps the
 * session token that the server hands back. InitializeAsync runs behind a one-slot lock. It tests
 * the saved host first, then races three fallback hosts through testServer and firstSuccessful,
 * and useServer records and saves the winner. Each Post, Get, Put and Delete call turns a relative
 * path into a full address through resolveUrl, which starts that resolution on first use. Each
 * request also sends the shared user model's token as a bearer header, and Post and Put store any
 * token returned in the Authorization response header.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

//requests to server are asynchronous
public class ServerClient
{
    /// <summary>
    /// Shared user model whose token is sent as the bearer credential on every request and replaced
    /// by readToken after a successful POST or PUT.
    /// </summary>
    private Veltetec.Model.User userModel = Veltetec.Model.User.Instance;
    /// <summary>
    /// Admits one InitializeAsync at a time, so concurrent first requests wait and then reuse the
    /// host the first one found.
    /// </summary>
    private AsyncSemaphore initializeLock = new AsyncSemaphore(1);

    /// <summary>
    /// Set by useServer and cleared at the start of each resolution, so a failed resolution leaves
    /// the client unresolved.
    /// </summary>
    private bool resolved;
    public static string ServerRootUrl { get; private set; }
    public static string DefaultServerRoot { get; set; }

    //singleton server instance
    private static ServerClient instance;
    public static ServerClient GetInstance() { if (instance == null) instance = new ServerClient(); return instance; }

    static ServerClient()
    {
        DefaultServerRoot = "https://api.service.example";
    }

    /// <summary>
    /// Exception type whose four constructors forward to Exception's; the protected one supports
    /// serialization.
    /// </summary>
    [Serializable]
    public class ClientException : Exception
    {
        public ClientException() { }
        public ClientException(string message) : base(message) { }
        public ClientException(string message, Exception inner) : base(message, inner) { }
        protected ClientException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context) { }
    }

    private Task<string> testServer(string startingPoint)
    {
        return TaskEx.Run<string>(async () =>
        {
            if (await testConnection("https://" + startingPoint + "/discover.php"))
                return startingPoint;
            throw new Exception("Cannot connect to server " + startingPoint);
        });
    }

    /// <summary>
    /// Completes with the result of the first task to finish successfully, and faults only after
    /// every task has failed; with an empty array the returned task never completes.
    /// </summary>
    private static Task<T> firstSuccessful<T>(params Task<T>[] tasks)
    {
        var completion = new TaskCompletionSource<T>();
        int remaining = tasks.Length;
        foreach (var task in tasks)
        {
            task.ContinueWith(async t =>
            {
                // TrySetResult is used because a later success finds the result already set and
                // must not throw.
                if (t.Status == TaskStatus.RanToCompletion)
                    completion.TrySetResult(await t);
                else if (Interlocked.Decrement(ref remaining) == 0)
                    completion.SetException(new Exception("No server could be reached"));
            });
        }
        return completion.Task;
    }

    /// <summary>
    /// Finds a reachable server, first from the saved address and then from the fallback hosts
    /// <param name="force">Resolves again even when a server is already known</param>
    /// </summary>
    public async Task<string> InitializeAsync(bool force = false)
    {
        await initializeLock.WaitAsync();
        try
        {
            // Returns the cached root unless the caller asks for a fresh resolution.
            if (resolved && !force) return ServerRootUrl;
            resolved = false;
            string serverUrl = null;
            // The saved host from a previous run is tried first; any failure is swallowed so the
            // fallback hosts still get tried.
            if (!String.IsNullOrEmpty(Veltetec.Properties.Settings.Default.ServerRoot))
            {
                try
                {
                    serverUrl = await testServer(Veltetec.Properties.Settings.Default.ServerRoot);
                    if (!String.IsNullOrEmpty(serverUrl))
                    {
                        useServer(serverUrl);
                        return ServerRootUrl;
                    }
                }
                catch
                {
                }
            }

            //try default servers
            serverUrl = await firstSuccessful(
                testServer("api1.service.example"),
                testServer("api2.service.example"),
                testServer("api3.service.example"));
            if (String.IsNullOrEmpty(serverUrl))
                throw new Exception("No server available");
            useServer(serverUrl);
            return ServerRootUrl;
        }
        finally
        {
            // Released in finally so a failed resolution does not block later callers forever.
            initializeLock.Release();
        }
    }

    private void useServer(string url)
    {
        resolved = true;
        ServerRootUrl = "https://" + url + "/api";
        Veltetec.Properties.Settings.Default.ServerRoot = url;
        Veltetec.Properties.Settings.Default.Save();
    }

    private async Task<string> resolveUrl(string url)
    {
        // Paths starting with "http" in any case are used as given; anything else is treated as
        // relative to the server root.
        if (url.ToLower().StartsWith("http", StringComparison.Ordinal)) return url;
        return await InitializeAsync(false) + url;
    }

    /// <summary>
    /// Returns false on any exception, including the ten-second timeout, so callers only see true
    /// or false.
    /// </summary>
    private async Task<bool> testConnection(string entry)
    {
        try
        {
            var Handler = new HttpClientHandler();
            Handler.Proxy = new WebProxy();
            using (var client = new HttpClient(Handler))
            {
                client.Timeout = new TimeSpan(0, 0, 10);
                // The probe address is absolute, so resolveUrl returns it unchanged and does not
                // re-enter InitializeAsync while the lock is held.
                var response = await client.GetAsync(await resolveUrl(entry));
                var result = await response.Content.ReadAsStringAsync();
                if (result == "OK")
                    return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Changes and returns the same object, overwriting any platform, version or source keys the
    /// caller set.
    /// </summary>
    private JObject addJSONHeaders(JObject parameters)
    {
        if (parameters == null) parameters = new JObject();
        parameters["platform"] = "windows";
        parameters["version"] = BuildInfo.GetVersion();
        var installSource = Veltetec.Properties.Settings.Default.InstallSource;
        // The source field is only added when an install source is recorded.
        if (!StringExtensions.IsEmptyText(installSource))
            parameters["source"] = installSource;
        return parameters;
    }

    private void readToken(HttpResponseMessage response)
    {
        if (response.Headers.Contains("Authorization"))
        {
            // Keeps the last space-separated part of the first Authorization value, so "Bearer
            // abc" stores "abc".
            var parts = response.Headers.GetValues("Authorization").FirstOrDefault().Split(new char[] { ' ' });
            userModel.token = parts.Last();
        }
    }

    /// <summary>
    /// Creates JSON with client headers before making the POST request 
    /// <param name="path">The server endpoint for the JSON object</param>
    /// <param name="parameters">The JSON object to POST</param>
    /// <param name="ignoreErrors">Selects the error raised when the request is unauthorized</param>
    /// </summary>
    public async Task<JObject> PostJsonAsync(string path, JObject parameters = null, bool ignoreErrors = false)
    {
        if (parameters == null) parameters = new JObject();
        // The client fields are merged into the body that is sent.
        parameters = addJSONHeaders(parameters);
        var Handler = new HttpClientHandler();
        Handler.Proxy = new WebProxy();
        var client = new HttpClient(Handler);
        try {
            // A new client is built for each request, so the current token is read at call time.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userModel.token);
            client.Timeout = new TimeSpan(0, 0, 15);
            var data = parameters.ToString();
            var response = await client.PostAsync(await resolveUrl(path), new StringContent(data, System.Text.Encoding.UTF8, "application/json"));
            if (response.IsSuccessStatusCode)
            {
                // A successful response may carry a renewed token, which later requests then use.
                readToken(response);
                var content = await response.Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(content);
                return jsonResponse;
            }
            // Unauthorized always raises ProcessingException; ignoreErrors only picks the message.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!ignoreErrors)
                    throw new ProcessingException("Authorization required");
                throw new ProcessingException("Authorization failed");
            }
            // Other failures give, for example, "An error occurred processing this request /x
            // (NotFound)": path first, then status.
            throw new Exception(String.Format("An error occurred processing this request {1} ({0})", response.StatusCode, path));
        }
        finally {
            if (client != null) client.Dispose();
        }
    }

    /// <summary>
    /// Creates JSON with client headers before making the Get request 
    /// <param name="getRequest">JSON parameters serialized directly into string path</param>
    /// <param name="timeout">Seconds before the request times out</param>
    /// </summary>
    public async Task<JObject> GetJsonAsync(string getRequest, JObject parameters = null, int timeout = 15)
    {
        if (parameters == null) parameters = new JObject();
        var items = new List<string>();
        // Keys and values are URL-encoded, so spaces, '&', '=' and '#' reach the server as they
        // are. The client fields are always added, so the query string is never empty.
        addJSONHeaders(parameters);
        foreach (var item in parameters)
        {
            // With parameters {"q":"a b"} this produces "q=a%20b" alongside the client fields.
            items.Add(Uri.EscapeDataString(item.Key) + "=" + (item.Value != null ? Uri.EscapeDataString(item.Value.ToString()) : null));
        }
        // The assembled "path?key=value&..." string goes to the overload that takes a path and a
        // timeout.
        return await GetJsonAsync(String.Format("{0}?{1}", getRequest, String.Join("&", items)), timeout);
    }

    /// <summary>
    /// Unlike Post and Put, this never reads a returned token.
    /// </summary>
    public async Task<JObject> GetJsonAsync(string path, int timeout = 15)
    {
        var Handler = new HttpClientHandler();
        Handler.Proxy = new WebProxy();
        var client = new HttpClient(Handler);
        try
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userModel.token);
            // timeout is in seconds.
            client.Timeout = new TimeSpan(0, 0, timeout);
            var response = await client.GetAsync(await resolveUrl(path));
            if (response.IsSuccessStatusCode)
            {
                var data = await response.Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(data);
                return jsonResponse;
            }
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new ProcessingException("Authorization required");
            throw new Exception(String.Format("Server cannot respond to this request {1} ({0})", response.StatusCode, path));
        }
        finally {
            if (client != null) client.Dispose();
        }
    }

    /// <summary>
    /// Sends the same body as PostJsonAsync, but with no special case for Unauthorized: every
    /// failure raises a general Exception.
    /// </summary>
    public async Task<JObject> PutJsonAsync(string path, JObject parameters = null)
    {
        if (parameters == null) parameters = new JObject();
        parameters = addJSONHeaders(parameters);
        var Handler = new HttpClientHandler();
        Handler.Proxy = new WebProxy();
        var client = new HttpClient(Handler);
        try
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userModel.token);
            client.Timeout = new TimeSpan(0, 0, 15);
            var data = parameters.ToString();
            var response = await client.PutAsync(await resolveUrl(path), new StringContent(data, System.Text.Encoding.UTF8, "application/json"));
            if (response.IsSuccessStatusCode)
            {
                readToken(response);
                var content = await response.Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(content);
                return jsonResponse;
            }
            throw new Exception(String.Format("Server cannot respond to this request {1} ({0})", response.StatusCode, path));
        }
        finally {
            if(client != null) client.Dispose();
        }
    }

    /// <summary>
    /// Sends no body or client fields, only the bearer token.
    /// </summary>
    public async Task<JObject> DeleteJsonAsync(string path, int timeout = 15)
    {
        var Handler = new HttpClientHandler();
        Handler.Proxy = new WebProxy();
        var client = new HttpClient(Handler);
        try
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userModel.token);
            client.Timeout = new TimeSpan(0, 0, timeout);
            var response = await client.DeleteAsync(await resolveUrl(path));
            // Only 204 No Content counts as success; any other status, including other 2xx codes,
            // reaches the exceptions below.
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                var data = await response.Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(data);
                return jsonResponse;
            }
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new ProcessingException("Authorization required");
            throw new Exception(String.Format("An error occurred processing this request {1} ({0})", response.StatusCode, path));
        }
        finally {
            if(client != null) client.Dispose();
        }
    }
}
