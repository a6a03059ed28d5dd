/*
 * Drives the User singleton against the fixture server through sign-in, the latest notification
 * and server list, password change, token refresh, banner ads and WeChat binding. xUnit builds a
 * new class instance for each test, so the constructor reconnects and marks the user logged out
 * before every test. The token, the LoginStateChanged subscribers, Server.cache, Server.areaInfo
 * and the TCode statics all carry over from one test to the next.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Veltetec.Model;
using Xunit;

[Collection("api")]
public class UserTests
{
    private readonly User user = User.Instance;

    public UserTests(ApiServerFixture api)
    {
        // A constructor cannot await, so it blocks until the server root is found.
        api.Connect().Wait();
        user.loggedIn = false;
    }

    [Fact]
    public async Task SignInChecksThePassword()
    {
        var raised = false;
        // The handler records the last state raised, so a failed sign-in must leave it false.
        Action<bool> handler = state => raised = state;
        user.LoginStateChanged += handler;
        try
        {
            await Assert.ThrowsAsync<ProcessingException>(() => user.Login("alice", "wrong"));
            Assert.False(user.loggedIn);
            Assert.False(raised);

            await user.Login("alice", "alice-pass");
            Assert.True(user.loggedIn);
            Assert.True(raised);
            Assert.False(string.IsNullOrEmpty(user.token));
        }
        finally
        {
            // Removing the handler keeps it from outliving this test on the shared singleton.
            user.LoginStateChanged -= handler;
        }
    }

    [Fact]
    public async Task LatestFillsTheNotificationAndTheServers()
    {
        await user.Login("alice", "alice-pass");
        await user.FetchLatest(true);

        Assert.Equal("Maintenance", (string)user.LatestNotification["title"]);
        Assert.Equal("Hong Kong", Server.areaInfo["HK"]);
        // The IDC proxy takes its serial from the user name and area, and reuses the session
        // token.
        var proxy = Server.cache["IDC"].proxy;
        Assert.Equal("proxy-idc.service.example:1080", proxy.server);
        Assert.Equal("alice-IDC", proxy.sn);
        Assert.Equal(user.token, proxy.token);

        // A later fetch updates a known area in place; the proxy keeps its own expiration.
        proxy.server = "stale";
        // Changing the server and expiration by hand shows what a fetch with false does. It reuses
        // the same proxy object, writes the server again and leaves expiration at 5. A fetch with
        // true then swaps in a new object.
        proxy.expiration = 5;
        await user.FetchLatest(false);
        Assert.Same(proxy, Server.cache["IDC"].proxy);
        Assert.Equal("proxy-idc.service.example:1080", proxy.server);
        Assert.Equal(5, proxy.expiration);

        await user.FetchLatest(true);
        Assert.NotSame(proxy, Server.cache["IDC"].proxy);
    }

    [Fact]
    public async Task ChangePasswordTakesTheOldPassword()
    {
        await user.Login("bob", "bob-pass");

        // The exception type is not pinned down here, only its message.
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => user.ChangePassword("not-it", "bob-new"));
        Assert.Equal("The old password is wrong", refused.Message);

        await user.ChangePassword("bob-pass", "bob-new");
        // After the change, the old password is refused and the new one works.
        await Assert.ThrowsAsync<ProcessingException>(() => user.Login("bob", "bob-pass"));
        await user.Login("bob", "bob-new");
    }

    [Fact]
    public async Task RefreshTokenTakesANewToken()
    {
        await user.Login("alice", "alice-pass");
        var old = user.token;

        await user.RefreshToken();

        Assert.NotEqual(old, user.token);
        // A fetch that goes through shows the server accepts the new token.
        await user.FetchLatest(false);
    }

    [Fact]
    public async Task BannerAdsComeWithTheirImages()
    {
        // This test never signs in first.
        var reply = await user.FetchBannerAds();

        var ads = (JArray)reply.SelectToken("banner_ads.ads");
        Assert.Equal(3, ads.Count);
        // Image addresses point at the fixture's https localhost server.
        Assert.StartsWith("https://localhost:", (string)ads[0]["image"]);
    }

    [Fact]
    public async Task WechatBindingChecksTheCode()
    {
        await user.Login("carol", "carol-pass");
        // Carol starts unbound. isBinded holds the string "true" or "false".
        await user.FetchTCodeVerification();
        Assert.True(TCode.isAllowed);
        Assert.Equal("false", TCode.isBinded);

        // A wrong code comes back as a failed reply with a message instead of an exception.
        var wrong = await user.WechatBind(new JObject { ["code"] = "WX-0000" });
        Assert.False(ResponseHelper.IsSuccess(wrong));
        Assert.Equal("The code is wrong", (string)wrong["message"]);

        Assert.True(ResponseHelper.IsSuccess(await user.WechatBind(new JObject { ["code"] = "WX-5062" })));
        await user.FetchTCodeVerification();
        // Once bound, binding is no longer allowed.
        Assert.False(TCode.isAllowed);
        Assert.Equal("true", TCode.isBinded);
    }
}
