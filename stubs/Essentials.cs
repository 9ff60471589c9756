/*
 * Stand-in for Xamarin.Essentials, whose Preferences and SecureStorage throw off Android:
 * each keeps a small JSON dictionary file in the device's data folder, read and written through.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Emulator;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// This stub does nothing here; Xamarin.Essentials records the current activity in Init.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class Preferences
    {
        private static readonly Store store = new Store("preferences.json");

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;

        public static void Set(string key, string value) => store.Set(key, value);

        public static void Remove(string key) => store.Set(key, null);
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Unlike Xamarin.Essentials, which encrypts values with the platform keystore, this stub
        /// keeps them as plain JSON text in the data folder.
        /// </summary>
        private static readonly Store store = new Store("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }
    }

    internal sealed class Store
    {
        private readonly string name;

        internal Store(string name) => this.name = name;

        private string FilePath => Path.Combine(Device.DataDirectory, name);

        private Dictionary<string, string> Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        internal string Get(string key) => Read().GetValueOrDefault(key);

        /* A null value removes the key. */
        internal void Set(string key, string value)
        {
            Dictionary<string, string> values = Read();
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
            Directory.CreateDirectory(Device.DataDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}
