// Stand-in for the helper library's secure storage (a phone keeps it in its keystore): the values
// are kept in the file StandIn names, so they last between launches as on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllLines(StandIn.SecureStorageFile, values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Read() => !File.Exists(StandIn.SecureStorageFile) ? new Dictionary<string, string>()
            : File.ReadAllLines(StandIn.SecureStorageFile).Select(l => l.Split('=')).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]));
    }
}
