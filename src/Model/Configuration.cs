using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Veltetec.Model
{
    /// <summary>
    /// What the client keeps between runs, in one JSON file in the user's application-data folder.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Ids of the games the user picked, the latest first.
        /// </summary>
        public List<string> recentGames = new List<string>();

        /// <summary>
        /// Each game's own settings by game id.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> gameConfigMap = new Dictionary<string, Dictionary<string, string>>();

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Veltetec", "config.json"); }
        }

        /// <summary>
        /// The saved configuration, or an empty one when none is saved yet.
        /// </summary>
        public static Configuration Load()
        {
            if (!File.Exists(FilePath))
                return new Configuration();
            return JsonConvert.DeserializeObject<Configuration>(File.ReadAllText(FilePath)) ?? new Configuration();
        }

        public static void Save(Configuration configuration)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(configuration, Formatting.Indented));
        }
    }
}
