/*
 * Checks ServerClient, a shared singleton, against the fixture's API server and against
 * LoopbackListener stubs that return a fixed status, body and Authorization header and record each
 * request with its body. The "api" collection gives every test the same ApiServerFixture and keeps
 * them from running at once. That matters because ServerClient.ServerRootUrl, the saved ServerRoot
 * setting and User.Instance.token are shared state that one test can leave changed for the next.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Veltetec.Model;
using Xunit;

[Collection("api")]
public class ServerClientTests
{
    private readonly ApiServerFixture api;
    private readonly ServerClient client = ServerClient.GetInstance();

    public ServerClientTests(ApiServerFixture api)
    {
        this.api = api;
    }

    [Fact]
    public async Task InitializeFindsTheSavedHost()
    {
        // Connect hands back the root it settled on, which must be the fixture's host over https
        // with "/api" appended, and it also stores that root in the static ServerRootUrl.
        var root = await api.Connect();

        Assert.Equal("https://" + api.Host + "/api", root);
        Assert.Equal(root, ServerClient.ServerRootUrl);
    }

    [Fact]
    public async Task ASavedHostThatDoesNotAnswerFallsToTheFallbackHosts()
    {
        try
        {
            // FreePort names a port that nothing listens on, so the saved host never answers and
            // the fallback hosts must fail as well for this message to come out.
            Veltetec.Properties.Settings.Default.ServerRoot = "localhost:" + ApiServerFixture.FreePort();
            var error = await Assert.ThrowsAnyAsync<Exception>(() => client.InitializeAsync(true));
            Assert.Equal("No server could be reached", error.Message);
        }
        finally
        {
            // Reconnecting puts back a working root, so later tests in the collection do not start
            // from the dead host.
            await api.Connect();
        }
    }

    [Fact]
    public async Task RequestsCarryTheClientFieldsAndTheTokenFromTheLastReply()
    {
        // Seeding a known token shows that the first request sends the token already held, and the
        // second sends the one taken from the first reply's "Bearer fresh-token" header, without
        // the "Bearer " prefix.
        User.Instance.token = "old";
        using (var listener = new LoopbackListener(200, "{\"done\":true}", "Bearer fresh-token"))
        {
            var reply = await client.PostJsonAsync(listener.Url + "post", new JObject { ["game"] = "starfall" });
            // The value holds a space, &, = and #, so it reads back as one "q" parameter only if
            // each is encoded.
            await client.GetJsonAsync(listener.Url + "get", new JObject { ["page"] = 2, ["q"] = "a b&c=d#e" });

            Assert.True(reply.Value<bool>("done"));
            Assert.Equal("fresh-token", User.Instance.token);
            // Requests holds each request and its body in the order they arrived. The POST body
            // must hold the caller's field plus the platform and version fields that the client
            // adds.
            var posted = JObject.Parse(listener.Requests[0].Item2);
            Assert.Equal("starfall", (string)posted["game"]);
            Assert.Equal("windows", (string)posted["platform"]);
            Assert.Equal(BuildInfo.GetVersion(), (string)posted["version"]);
            Assert.Equal("Bearer old", listener.Requests[0].Item1.Headers["Authorization"]);
            var get = listener.Requests[1].Item1;
            Assert.Equal("2", get.QueryString["page"]);
            Assert.Equal("windows", get.QueryString["platform"]);
            Assert.Equal("a b&c=d#e", get.QueryString["q"]);
            Assert.Equal("Bearer fresh-token", get.Headers["Authorization"]);
        }
    }

    [Fact]
    public async Task UnauthorizedRepliesThrow()
    {
        using (var listener = new LoopbackListener(401))
        {
            // A 401 on GET or POST gives "Authorization required", while a POST with true as its
            // third argument gives "Authorization failed".
            Assert.Equal("Authorization required", (await Assert.ThrowsAsync<ProcessingException>(() => client.GetJsonAsync(listener.Url, 15))).Message);
            Assert.Equal("Authorization required", (await Assert.ThrowsAsync<ProcessingException>(() => client.PostJsonAsync(listener.Url))).Message);
            Assert.Equal("Authorization failed", (await Assert.ThrowsAsync<ProcessingException>(() => client.PostJsonAsync(listener.Url, null, true))).Message);
            await Assert.ThrowsAsync<ProcessingException>(() => client.DeleteJsonAsync(listener.Url));
            // PUT reports it as any other failure.
            Assert.IsNotType<ProcessingException>(await Assert.ThrowsAnyAsync<Exception>(() => client.PutJsonAsync(listener.Url)));
        }
    }

    [Fact]
    public async Task DeleteSucceedsOnNoContentOnly()
    {
        // Only a 204 with an empty body counts as a delete that worked, and the result is null. A
        // plain 200 throws.
        using (var noContent = new LoopbackListener(204, ""))
            Assert.Null(await client.DeleteJsonAsync(noContent.Url + "games/1"));
        using (var ok = new LoopbackListener(200))
            await Assert.ThrowsAnyAsync<Exception>(() => client.DeleteJsonAsync(ok.Url + "games/1"));
    }
}
