/*
 * Holds reward and check settings as process-wide state: one lazily created DailyChecks object,
 * plus static properties on UserRewards and TCode that callers read and write directly without any
 * instance.
 */
using System;
using Newtonsoft.Json;

namespace Veltetec.Model
{
    public class DailyChecks
    {
        private static DailyChecks _instance;
        public bool available { get; set; }
        public string image { get; set; }
        public string link { get; set; }

        public static DailyChecks Instance
        {
            get
            {
                // The object is created on the first read of Instance, and every later read
                // returns that same object.
                if (_instance == null)
                    _instance = new DailyChecks();

                return _instance;
            }
        }
    }

    public class UserRewards
    {
        public static int count { get; set; }
        public static int account { get; set; } = 0;
        public static String qq_group { get; set; }
    }

    public class TCode
    {
        public static bool isAllowed { get; set; }
        public static String rewards { get; set; }
        public static String isBinded { get; set; }
    }

}
