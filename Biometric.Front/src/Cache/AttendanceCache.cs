/*
 * Holds one process-wide cache of attendance records, each paired with a flag, persisted to a JSON
 * file in the plugin's data storage directory. The shared instance is built by the static
 * constructor when the type is first used.
 */
using BeOpen.Common.Cache;
using Biometric.External.ExternalModels;
using System;
using System.IO;
using Resto.Front.Api;

namespace Biometric.Front.Cache
{
    public class AttendanceCache : IDisposable
    {
        static AttendanceCache() => _instance = new AttendanceCache();

        const string fileName = "attendancecache.json";

        private static readonly AttendanceCache _instance;
        public static AttendanceCache Instance => _instance;

        public SerializableCache<Tuple<IikoAttendance, bool>> Cache { get; set; }

        private string _cacheFilePath;

        private readonly object _cacheFileLock;

        public AttendanceCache()
        {
            // The path comes from the host plugin context, so building an instance needs that
            // context to be ready, including the static instance on first access.
            _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), fileName);
            Cache = new SerializableCache<Tuple<IikoAttendance, bool>>(_cacheFilePath);
        }

        public void Dispose()
        {
            Cache.Dispose();
        }
    }
}
