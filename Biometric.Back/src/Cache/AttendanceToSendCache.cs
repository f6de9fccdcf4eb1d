/*
 * Keeps one process-wide SerializablePool of attendance-and-flag pairs, stored as a JSON file in
 * the same folder as the attendance cache's file and created when the class is first used. The API
 * client replays entries from this pool and removes them.
 */
using System;
using System.IO;
using BeOpen.Common.Cache;
using Biometric.External.ExternalModels;
using Newtonsoft.Json;

namespace Biometric.Back.Cache
{
    public class AttendanceToSendCache
    {
        /// <summary>
        /// This is declared before _instance because static initializers run in textual order;
        /// otherwise the constructor would lock on null and throw.
        /// </summary>
        private static object _locker = new object();
        private static readonly AttendanceToSendCache _instance = new AttendanceToSendCache();
        private readonly string _cacheFilePath;
        private const string fileName = "tosendcache.json";
        public SerializablePool<Tuple<IikoAttendance, bool>> Cache { get; set; }

        public static AttendanceToSendCache Instance
        {
            get
            {
                return _instance;
            }
        }

        private AttendanceToSendCache()
        {
            _cacheFilePath = Path.Combine(string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\iiko"), fileName);
            lock (_locker)
            {
                Cache = new SerializablePool<Tuple<IikoAttendance, bool>>(_cacheFilePath);
            }
        }
    }
}
