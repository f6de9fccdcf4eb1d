// Stand-in for the ZK fingerprint engine ActiveX control (ZKFPEngXControl.ZKFPEngX) and its sensor.
// The sensor is a folder named by the environment variable ZKFP_SCAN_FOLDER (its name is the sensor's
// serial number); each image file that appears in it while capturing is one finger put on the sensor.
// A template is the image scaled to 32 x 32 grey levels (Base64); the match score is the correlation of
// two templates in percent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace ZKFPEngXControl
{
    public delegate void IZKFPEngXEvents_OnCaptureEventHandler(bool ActionResult, object ATemplate);

    public class ZKFPEngX
    {
        public const string ScanFolderSetting = "ZKFP_SCAN_FOLDER";
        private const int Side = 32;

        private readonly object _lock = new object();
        private readonly HashSet<string> _seen = new HashSet<string>();
        private readonly Dictionary<int, Dictionary<int, byte[]>> _cacheDbs = new Dictionary<int, Dictionary<int, byte[]>>();
        private int _lastDbHandle;
        private string _folder;
        private Timer _poll;
        private SynchronizationContext _context;
        private byte[] _image;
        private byte[] _template;

        /// <summary>Raised for each finger put on the sensor: whether a template was taken, and the template.</summary>
        public event IZKFPEngXEvents_OnCaptureEventHandler OnCapture;

        public string FPEngineVersion { get; set; }
        public int Threshold { get; set; } = 10;
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }
        public string SensorSN => _folder == null ? string.Empty : new DirectoryInfo(_folder).Name;

        /// <summary>0 when the sensor (the scan folder) is there, 1 when it is not.</summary>
        public int InitEngine()
        {
            var folder = Environment.GetEnvironmentVariable(ScanFolderSetting);
            _folder = !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? Path.GetFullPath(folder) : null;
            return _folder == null ? 1 : 0;
        }

        public void EndEngine()
        {
            CancelCapture();
            _folder = null;
        }

        /// <summary>Watches the sensor; files already in the folder count as taken away. Captures are raised on
        /// the synchronization context of the caller, as the control raises its events on its own thread.</summary>
        public void BeginCapture()
        {
            if (_folder == null) return;
            CancelCapture();
            _context = SynchronizationContext.Current;
            lock (_lock)
                foreach (var file in Directory.GetFiles(_folder)) _seen.Add(file);
            _poll = new Timer(_ => Poll(), null, 200, 200);
        }

        public void CancelCapture()
        {
            _poll?.Dispose();
            _poll = null;
        }

        private void Poll()
        {
            string[] fresh;
            lock (_lock)
                fresh = Directory.Exists(_folder ?? string.Empty) ? Directory.GetFiles(_folder).OrderBy(f => f).Where(_seen.Add).ToArray() : new string[0];
            foreach (var file in fresh)
            {
                var taken = TakeImage(file);
                var template = taken ? GetTemplateAsString() : null;
                if (_context != null) _context.Post(_ => OnCapture?.Invoke(taken, template), null);
                else OnCapture?.Invoke(taken, template);
            }
        }

        private bool TakeImage(string file)
        {
            try
            {
                using (var image = Image.Load<L8>(file))
                {
                    var pixels = new byte[image.Width * image.Height];
                    image.CopyPixelDataTo(pixels);
                    var template = new byte[Side * Side];
                    using (var small = image.Clone(x => x.Resize(Side, Side)))
                        small.CopyPixelDataTo(template);
                    lock (_lock)
                    {
                        ImageWidth = image.Width;
                        ImageHeight = image.Height;
                        _image = pixels;
                        _template = template;
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnknownImageFormatException || e is InvalidImageContentException)
            {
                return false;
            }
        }

        /// <summary>The template of the last capture.</summary>
        public string GetTemplateAsString()
        {
            lock (_lock) return _template == null ? string.Empty : Convert.ToBase64String(_template);
        }

        /// <summary>The grey levels of the last capture, one byte a pixel, row by row.</summary>
        public bool GetFingerImage(ref object image)
        {
            lock (_lock)
            {
                if (_image == null) return false;
                image = _image.Clone();
                return true;
            }
        }

        public int CreateFPCacheDB()
        {
            lock (_lock)
            {
                _cacheDbs[++_lastDbHandle] = new Dictionary<int, byte[]>();
                return _lastDbHandle;
            }
        }

        public void FreeFPCacheDB(int handle)
        {
            lock (_lock) _cacheDbs.Remove(handle);
        }

        /// <summary>0 when added, 1 when a template with this id was there and is replaced, -1 for a bad template
        /// or handle.</summary>
        public int AddRegTemplateStrToFPCacheDB(int handle, int id, string template)
        {
            var bytes = Decode(template);
            lock (_lock)
            {
                if (bytes == null || !_cacheDbs.TryGetValue(handle, out var db)) return -1;
                var replaced = db.ContainsKey(id);
                db[id] = bytes;
                return replaced ? 1 : 0;
            }
        }

        /// <summary>1 when removed, 0 when the id was not there, -1 for a bad handle.</summary>
        public int RemoveRegTemplateFromFPCacheDB(int handle, int id)
        {
            lock (_lock)
                return _cacheDbs.TryGetValue(handle, out var db) ? (db.Remove(id) ? 1 : 0) : -1;
        }

        /// <summary>The id of the best-matching template (the template as a string or its bytes), -1 when none
        /// scores at least <see cref="Threshold"/>; <paramref name="score"/> is the best score (0-100),
        /// <paramref name="processedCount"/> how many templates were compared.</summary>
        public int IdentificationInFPCacheDB(int handle, object template, ref int score, ref int processedCount)
        {
            var probe = template as byte[] ?? Decode(template as string);
            var best = -1;
            score = 0;
            processedCount = 0;
            lock (_lock)
            {
                if (probe == null || !_cacheDbs.TryGetValue(handle, out var db)) return -1;
                foreach (var entry in db)
                {
                    processedCount++;
                    var s = Score(probe, entry.Value);
                    if (s > score || best == -1) { score = s; best = entry.Key; }
                }
            }
            return score >= Threshold ? best : -1;
        }

        private static byte[] Decode(string template)
        {
            try
            {
                var bytes = Convert.FromBase64String(template ?? string.Empty);
                return bytes.Length == Side * Side ? bytes : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Correlation of the two templates' grey levels in percent, 0 when negative or flat.</summary>
        private static int Score(byte[] a, byte[] b)
        {
            double meanA = a.Average(v => (double)v), meanB = b.Average(v => (double)v), ab = 0, aa = 0, bb = 0;
            for (var i = 0; i < a.Length; i++)
            {
                ab += (a[i] - meanA) * (b[i] - meanB);
                aa += (a[i] - meanA) * (a[i] - meanA);
                bb += (b[i] - meanB) * (b[i] - meanB);
            }
            return aa == 0 || bb == 0 ? (a.SequenceEqual(b) ? 100 : 0) : Math.Max(0, (int)Math.Round(100 * ab / Math.Sqrt(aa * bb)));
        }
    }

    /// <summary>The control's class, as the desktop app creates it.</summary>
    public class ZKFPEngXClass : ZKFPEngX
    {
    }
}
