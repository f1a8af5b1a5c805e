// Toolkit replacement (BGC.Users): the player's data, kept with the settings in one JSON file in
// the data folder.
using System.IO;
using System.Text.Json.Nodes;

namespace BGC.Users
{
    public static class PlayerData
    {
        private static DataStore globalData;

        public static DataStore GlobalData
        {
            get
            {
                string path = Path.Combine(UnityEngine.Application.persistentDataPath, "playerdata.json");
                if (globalData?.Path != path)
                {
                    globalData = new DataStore(path);
                }
                return globalData;
            }
        }

        public static string LoggingName => GlobalData.GetString("LoggingName", "Default");

        public static void Save() => GlobalData.Save();
    }

    public class DataStore
    {
        private readonly JsonObject values;

        public string Path { get; }

        public DataStore(string path)
        {
            Path = path;
            values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        public bool HasKey(string key) => values.ContainsKey(key);

        public string GetString(string key, string defaultValue) => HasKey(key) ? (string)values[key] : defaultValue;

        public void SetString(string key, string value) => values[key] = value;

        public bool GetBool(string key, bool defaultValue) => HasKey(key) ? (bool)values[key] : defaultValue;

        public void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, values.ToJsonString());
        }
    }
}
