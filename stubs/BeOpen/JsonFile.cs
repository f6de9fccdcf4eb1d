// Part of the stand-in for the maker's cache library: the JSON file the pool and the cache keep.
using System.IO;
using Newtonsoft.Json;

namespace BeOpen.Common.Cache
{
    internal static class JsonFile
    {
        public static T Read<T>(string path) where T : new()
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // Written beside and renamed over the file, so a reader never sees it half written.
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
