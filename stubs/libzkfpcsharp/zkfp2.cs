// Stand-in for the ZK fingerprint reader SDK (libzkfpcsharp.zkfp2 and its error codes). The sensor is a
// folder, named by the appSettings key "ZkScanFolder": each image file put there is one scan. A template
// is the SHA-256 of the scanned pixels, so two scans of the same image match.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace libzkfpcsharp
{
    public static class zkfperrdef
    {
        public const int ZKFP_ERR_OK = 0;
        public const int ZKFP_ERR_INIT = -1;
        public const int ZKFP_ERR_NO_DEVICE = -3;
        public const int ZKFP_ERR_CAPTURE = -8;
        public const int ZKFP_ERR_NOT_FOUND = -17;
    }

    public static class zkfp
    {
        public const int ZKFP_ERR_OK = zkfperrdef.ZKFP_ERR_OK;
    }

    public static class zkfp2
    {
        private const int Width = 300;
        private const int Height = 400;
        private const int Dpi = 500;
        private static readonly string[] ImageExtensions = { ".png", ".bmp", ".jpg", ".jpeg" };

        private static readonly object _locker = new object();
        private static readonly HashSet<string> _scanned = new HashSet<string>();
        private static readonly Dictionary<IntPtr, Dictionary<int, byte[]>> _databases = new Dictionary<IntPtr, Dictionary<int, byte[]>>();
        private static string _folder;
        private static int _nextHandle = 1;

        public static int Init()
        {
            _folder = ConfigurationManager.AppSettings["ZkScanFolder"];
            return string.IsNullOrEmpty(_folder) ? zkfperrdef.ZKFP_ERR_INIT : zkfperrdef.ZKFP_ERR_OK;
        }

        public static int Terminate()
        {
            _folder = null;
            return zkfperrdef.ZKFP_ERR_OK;
        }

        public static int GetDeviceCount()
        {
            return Directory.Exists(_folder) ? 1 : 0;
        }

        public static IntPtr OpenDevice(int index)
        {
            return index == 0 && GetDeviceCount() == 1 ? NewHandle() : IntPtr.Zero;
        }

        /// <summary>
        /// Returns OK without releasing anything, whereas the SDK's CloseDevice closes the opened
        /// reader; handles from OpenDevice stay usable here.
        /// </summary>
        public static int CloseDevice(IntPtr device)
        {
            return zkfperrdef.ZKFP_ERR_OK;
        }

        /// <summary>
        /// 1 width, 2 height, 3 dpi (4-byte ints); 1103 the serial number, from the folder's name.
        /// </summary>
        public static int GetParameters(IntPtr device, int code, byte[] value, ref int size)
        {
            byte[] data;
            switch (code)
            {
                case 1: data = BitConverter.GetBytes(Width); break;
                case 2: data = BitConverter.GetBytes(Height); break;
                case 3: data = BitConverter.GetBytes(Dpi); break;
                case 1103: data = Encoding.ASCII.GetBytes(new DirectoryInfo(_folder).Name); break;
                default: return zkfperrdef.ZKFP_ERR_NOT_FOUND;
            }
            size = Math.Min(data.Length, value.Length);
            Array.Copy(data, value, size);
            return zkfperrdef.ZKFP_ERR_OK;
        }

        public static bool ByteArray2Int(byte[] buf, ref int value)
        {
            value = BitConverter.ToInt32(buf, 0);
            return true;
        }

        /// <summary>
        /// Takes the next image file not yet scanned: its grey pixels at the sensor's size go to
        /// image, its template to template.
        /// </summary>
        public static int AcquireFingerprint(IntPtr device, byte[] image, byte[] template, ref int size)
        {
            string file;
            lock (_locker)
            {
                file = Directory.GetFiles(_folder).OrderBy(f => f).FirstOrDefault(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()) && !_scanned.Contains(f));
                if (file == null)
                    return zkfperrdef.ZKFP_ERR_CAPTURE;
                _scanned.Add(file);
            }
            using (var source = new Bitmap(file))
            using (var scan = new Bitmap(source, Width, Height))
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        var pixel = scan.GetPixel(x, y);
                        image[y * Width + x] = (byte)((pixel.R * 30 + pixel.G * 59 + pixel.B * 11) / 100);
                    }
            }
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(image, 0, Width * Height);
                Array.Copy(hash, template, hash.Length);
                size = hash.Length;
            }
            return zkfperrdef.ZKFP_ERR_OK;
        }

        public static IntPtr DBInit()
        {
            var db = NewHandle();
            lock (_locker)
                _databases[db] = new Dictionary<int, byte[]>();
            return db;
        }

        public static int DBAdd(IntPtr db, int fid, byte[] template)
        {
            lock (_locker)
                _databases[db][fid] = template;
            return zkfperrdef.ZKFP_ERR_OK;
        }

        /// <summary>
        /// Gives only 100 for identical hashes and 0 otherwise, whereas the SDK's matcher returns
        /// graded similarity scores.
        /// </summary>
        public static int DBMatch(IntPtr db, byte[] template1, byte[] template2)
        {
            return Same(template1, template2) ? 100 : 0;
        }

        public static int DBIdentify(IntPtr db, byte[] template, ref int fid, ref int score)
        {
            lock (_locker)
                foreach (var entry in _databases[db])
                    if (Same(entry.Value, template))
                    {
                        fid = entry.Key;
                        score = 100;
                        return zkfperrdef.ZKFP_ERR_OK;
                    }
            return zkfperrdef.ZKFP_ERR_NOT_FOUND;
        }

        public static string BlobToBase64(byte[] blob, int size)
        {
            return Convert.ToBase64String(blob, 0, size);
        }

        public static byte[] Base64ToBlob(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        // A template is the 32-byte hash at the start of its buffer.
        private static bool Same(byte[] a, byte[] b)
        {
            return a.Length >= 32 && b.Length >= 32 && a.Take(32).SequenceEqual(b.Take(32));
        }

        private static IntPtr NewHandle()
        {
            lock (_locker)
                return new IntPtr(_nextHandle++);
        }
    }
}
