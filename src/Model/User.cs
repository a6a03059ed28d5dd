using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Veltetec.Model
{
    /// <summary>
    /// The user of this client and the server calls made for them. ServerClient keeps the session
    /// token here: it stores the token from each reply's Authorization header and sends it back.
    /// </summary>
    public class User
    {
        private static User instance;

        /// <summary>
        /// ServerClient takes Instance when it is created, so the client is only reached inside the
        /// calls below, never while Instance is being made.
        /// </summary>
        public static User Instance
        {
            get
            {
                if (instance == null)
                    instance = new User();
                return instance;
            }
        }

        public string token;
        public bool loggedIn;
        public event Action<bool> LoginStateChanged;

        /// <summary>
        /// The latest notification from the server; an empty object until fetched.
        /// </summary>
        public JObject LatestNotification = new JObject();

        private static ServerClient Client
        {
            get { return ServerClient.GetInstance(); }
        }

        /// <summary>
        /// Signs in. A wrong user name or password throws ProcessingException.
        /// </summary>
        public async Task Login(string username, string password)
        {
            var parameters = new JObject { ["username"] = username, ["password"] = password };
            EnsureSuccess(await Client.PostJsonAsync("/user/login", parameters, ignoreErrors: true));
            loggedIn = true;
            LoginStateChanged?.Invoke(true);
        }

        /// <summary>
        /// Throws with the server's message when it refuses, e.g. for a wrong old password.
        /// </summary>
        public async Task ChangePassword(string oldPassword, string newPassword)
        {
            var parameters = new JObject { ["old_password"] = oldPassword, ["new_password"] = newPassword };
            EnsureSuccess(await Client.PutJsonAsync("/user/password", parameters));
        }

        public Task<JObject> FetchBannerAds()
        {
            return Client.GetJsonAsync("/banner_ads", new JObject());
        }

        /// <summary>
        /// Fetches the latest notification and the proxy servers by area. A full fetch replaces the
        /// server cache; otherwise an area already known is updated in place, taking a changed
        /// proxy's address and keys while that proxy keeps its own expiration.
        /// </summary>
        public async Task FetchLatest(bool full)
        {
            var reply = await Client.GetJsonAsync("/user/latest", new JObject());
            EnsureSuccess(reply);
            LatestNotification = reply["notification"] as JObject ?? new JObject();

            if (full)
                Server.cache.Clear();
            var servers = reply["servers"]?.ToObject<Dictionary<string, ServerConfig>>() ?? new Dictionary<string, ServerConfig>();
            foreach (var entry in servers)
            {
                ServerConfig known;
                if (Server.cache.TryGetValue(entry.Key, out known) && known.proxy != null && entry.Value.proxy != null)
                {
                    if (!known.proxy.Equals(entry.Value.proxy))
                        known.proxy.CopyConfig(entry.Value.proxy);
                    known.expiration = entry.Value.expiration;
                }
                else
                {
                    Server.cache[entry.Key] = entry.Value;
                }
            }

            var areas = reply["areas"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
            foreach (var area in areas)
                Server.areaInfo[area.Key] = area.Value;
        }

        /// <summary>
        /// Asks for a new session token; ServerClient takes it from the reply's header.
        /// </summary>
        public async Task RefreshToken()
        {
            EnsureSuccess(await Client.PostJsonAsync("/user/token"));
        }

        public async Task FetchTCodeVerification()
        {
            var reply = await Client.GetJsonAsync("/user/tcode", new JObject());
            EnsureSuccess(reply);
            TCode.isAllowed = reply.Value<bool>("isAllowed");
            TCode.rewards = reply.Value<string>("rewards");
            TCode.isBinded = reply.Value<string>("isBinded");
        }

        /// <summary>
        /// Binds a WeChat account with the code the user entered; the reply says whether it took.
        /// </summary>
        public Task<JObject> WechatBind(JObject parameters)
        {
            return Client.PostJsonAsync("/user/wechat_bind", parameters);
        }

        private static void EnsureSuccess(JObject reply)
        {
            if (!ResponseHelper.IsSuccess(reply))
                throw new Exception(reply?.Value<string>("message") ?? "The server refused the request");
        }
    }
}
