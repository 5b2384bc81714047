// Stand-in for the native Bluetooth LE plug-in: each program advertises its last packet as a file in a shared folder until it ends, and hears each packet that others keep there once, until it is written again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BluetoothLE
{
    public static class NearbyRadio
    {
        /// <summary>
        /// The folder that stands in for the air; programs sharing it hear each other.
        /// </summary>
        public static string Folder = Path.Combine(Path.GetTempPath(), "nearby-radio");

        static readonly string id = Guid.NewGuid().ToString("N");
        static readonly Dictionary<string, DateTime> heard = new Dictionary<string, DateTime>();

        public static void AdvertiseData(IntPtr data, int numBytes)
        {
            var bytes = new byte[numBytes];
            Marshal.Copy(data, bytes, 0, numBytes);
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, id + ".packet");
            if (!File.Exists(path))
            {
                // The program stops advertising when it ends.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(path);
            }
            File.WriteAllBytes(path + ".tmp", bytes);
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>
        /// Copies one packet that another program advertises and that was not heard since it was written; returns its length, or 0.
        /// </summary>
        public static int GetNewData(IntPtr buffer, int maxBytes)
        {
            if (!Directory.Exists(Folder))
            {
                return 0;
            }
            foreach (var path in Directory.GetFiles(Folder, "*.packet"))
            {
                var written = File.GetLastWriteTimeUtc(path);
                if (Path.GetFileNameWithoutExtension(path) == id || (heard.TryGetValue(path, out var last) && last == written))
                {
                    continue;
                }
                heard[path] = written;
                var bytes = File.ReadAllBytes(path);
                int count = Math.Min(bytes.Length, maxBytes);
                Marshal.Copy(bytes, 0, buffer, count);
                return count;
            }
            return 0;
        }
    }
}
