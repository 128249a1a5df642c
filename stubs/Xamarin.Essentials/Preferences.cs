// Stand-in for Xamarin.Essentials Preferences: the app's key/value settings, kept as a JSON file in
// the app's private folder (Environment.SpecialFolder.Personal) so they survive a restart as on the
// phone.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();
        static JObject values;

        /// <summary>
        /// Values go to a JSON file in the Personal folder, where Xamarin.Essentials on Android
        /// keeps them in SharedPreferences.
        /// </summary>
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "xamarin.essentials.preferences.json");

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        /// <summary>A null value removes the key, as on the phone.</summary>
        public static void Set(string key, string value) => Write(key, value == null ? null : new JValue(value));

        public static void Set(string key, bool value) => Write(key, new JValue(value));

        public static void Set(string key, int value) => Write(key, new JValue(value));

        static T Read<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                Load();
                JToken token = values[key];
                return token == null ? defaultValue : token.ToObject<T>();
            }
        }

        static void Write(string key, JToken value)
        {
            lock (gate)
            {
                Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString(Formatting.Indented));
            }
        }

        static void Load()
        {
            if (values != null)
            {
                return;
            }
            string path = FilePath;
            values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }
    }
}
