/*
 * Checks that Server equality compares server, sn and token only, and that CopyConfig takes token
 * and country from the other server but leaves expiration.
 */
using Veltetec.Model;
using Xunit;

public class ServerTests
{
    /// <summary>
    /// Server, sn and area stay fixed, so each test varies only the token, country and expiration.
    /// </summary>
    private static Server Make(string token, string country, long expiration)
    {
        return new Server { server = "proxy:1080", sn = "sn-1", token = token, country = country, area = "HK", expiration = expiration };
    }

    [Fact]
    public void EqualsLooksAtServerSnAndTokenOnly()
    {
        Assert.True(Make("t", "HK", 1).Equals(Make("t", "CN", 2)));
        Assert.False(Make("t", "HK", 1).Equals(Make("u", "HK", 1)));
        Assert.False(Make("t", "HK", 1).Equals(null));
    }

    [Fact]
    public void CopyConfigKeepsTheExpiration()
    {
        var target = Make("old", "CN", 100);

        target.CopyConfig(Make("new", "HK", 999));

        Assert.Equal("new", target.token);
        Assert.Equal("HK", target.country);
        Assert.Equal(100, target.expiration);
    }
}
