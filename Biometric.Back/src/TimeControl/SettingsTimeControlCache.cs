/*
 * Holds one process-wide instance, created by the static constructor, whose Cache is a
 * SerializablePool of strings backed by a JSON file in a subfolder of the user's roaming
 * application data folder.
 */
using BeOpen.Common.Cache;
using System;
using System.IO;
using System.Linq;

namespace Biometric.Back.TimeControl
{    
    public class SettingsTimeControlCache
    {
        private static readonly SettingsTimeControlCache _instance;

        private const string fileName = "settingsTimeControlCache.json";

        public static SettingsTimeControlCache Instance
        {
            get
            {
                return _instance;
            }
        }
                
        public SerializablePool<string> Cache
        {
            get;
            set;
        }
        
        static SettingsTimeControlCache()
        {
            _instance = new SettingsTimeControlCache();
        }

        private readonly object _locker = new object();
        /// <summary>
        /// Field initializers run before the constructor body, so this path is set when the pool is
        /// created.
        /// </summary>
        private readonly string _cacheFilePath = Path.Combine(
               string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\iiko"),
               fileName
        );

        private SettingsTimeControlCache()
        {
            lock (_locker)
            {
                Cache = new SerializablePool<string>(_cacheFilePath);
            }
        }

        /// <summary>
        /// Only disposes the pool; the same instance stays in Instance.
        /// </summary>
        public void Dispose()
        {
            Cache.Dispose();
        }
    }
}
