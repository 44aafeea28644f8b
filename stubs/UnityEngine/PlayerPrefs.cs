// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Prefs
        {
            get {
                if (prefs == null) {
                    string p = FilePath;
                    prefs = File.Exists(p) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(p)) : null;
                    if (prefs == null) prefs = new Dictionary<string, object>();
                }
                return prefs;
            }
        }

        internal static void Reset() { prefs = null; } // stand-in: read the file again

        /// <summary>
        /// Each set writes the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save or quit.
        /// </summary>
        public static void SetFloat(string key, float value) { Prefs[key] = (double)value; Save(); }
        public static void SetString(string key, string value) { Prefs[key] = value; Save(); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs)); }
    }
}
