/*
 * Describes a proxy server entry and keeps shared lookup state for servers. The static constructor
 * runs before any static member is used: it creates an empty config cache keyed by string and an
 * empty area map, and sets the active area. Two instances are equal only when server, sn and token
 * all match, and CopyConfig overwrites one entry's fields from another.
 */
using System;
using System.Collections.Generic;

namespace Veltetec.Model
{
    [Serializable]
    public class Server
    {
        static Server()
        {
            cache = new Dictionary<string, ServerConfig>();
            areaInfo = new Dictionary<string, string>();
            activeArea = "IDC";
        }

        public static Dictionary<String, ServerConfig> cache;
        public static Dictionary<String, String> areaInfo;

        public String server;
        public String sn;
        public String token;
        public String country;
        public String area;
        public long expiration;

        public static String activeArea;
     
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is Server))
                return false;

            var s = (Server)obj;
            if (this.server == s.server) 
            {
                if ( this.sn == s.sn)
                {
                    return this.token == s.token;
                }
            }

            return false;
        }


        /// <summary>
        /// The expiration field is not copied, so the target keeps its own value.
        /// </summary>
        public void CopyConfig(Server s)
        {
            this.server = s.server;
            this.sn = s.sn;
            this.token = s.token;
            this.country = s.country;
            this.area = s.area;
        }
    }

    [Serializable]
    public class ServerConfig
    {
        public Server proxy;
        public int expiration;
    }
}
