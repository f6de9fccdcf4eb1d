/*
 * Keeps one process-wide SerializableCache of attendance-and-flag pairs. The cache is backed by a
 * JSON file in the user's roaming application data folder and is created when the class is first
 * used; callers reach it through Instance, and Dispose passes disposal on to it.
 */
using System;
using System.IO;
using BeOpen.Common.Cache;
using Biometric.External.ExternalModels;

namespace Biometric.Back.Cache
{
    public class AttendanceCache
    {
        private static readonly AttendanceCache _instance = new AttendanceCache();
        private readonly object _cacheFileLock;
        private const string fileName = "attendancecache.json";
        private string _cacheFilePath;
        public SerializableCache<Tuple<IikoAttendance, bool>> Cache { get; set; }

        public static AttendanceCache Instance
        {
            get
            {
                return _instance;
            }
        }

        private AttendanceCache()
        {
            _cacheFileLock = new object();
            // The subfolder name is added with a literal backslash rather than through
            // Path.Combine, so the path uses Windows separators.
            _cacheFilePath = Path.Combine(string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\iiko"), fileName);
            lock (_cacheFileLock)
            {
                Cache = new SerializableCache<Tuple<IikoAttendance, bool>>(_cacheFilePath);
            }
        }

        public void Dispose()
        {
            this.Cache.Dispose();
        }
    }
}
