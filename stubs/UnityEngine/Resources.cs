// Stands in for Unity's UnityEngine.Resources, TextAsset and AssetBundle, for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    // Assets come from files under the Resources folder beside the game's dll, matched without
    // regard to case: text files as TextAsset, images as (blank) Sprite and Texture2D, WAV sounds as
    // AudioClip. Prefabs are the objects the host registered under the path.
    public static class Resources
    {
        /// <summary>
        /// Unity also imports .xml, .html, .htm, .yaml and .fnt files as TextAsset, but such files
        /// are not found here.
        /// </summary>
        internal static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes" };
        /// <summary>
        /// Only PNG and JPEG count as images here, while Unity also imports other formats such as
        /// .tga, .psd and .bmp.
        /// </summary>
        internal static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        /// <summary>
        /// Only WAV loads as an AudioClip here; Unity also imports .ogg, .mp3 and other formats.
        /// </summary>
        internal static readonly string[] AudioExtensions = { ".wav" };

        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object[]> folderCache = new Dictionary<string, Object[]>();

        internal static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            if (path == null)
            {
                return null;
            }
            if (typeof(T) == typeof(GameObject))
            {
                return Host.Prefab(path) as T;
            }
            string key = typeof(T).FullName + ":" + path;
            if (cache.TryGetValue(key, out Object found) && found != null)
            {
                return (T)found;
            }
            T asset = null;
            string file = FindFile(path, ExtensionsFor(typeof(T)));
            if (file != null)
            {
                asset = FromFile(typeof(T), Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file), Path.GetExtension(file)) as T;
            }
            if (asset != null)
            {
                cache[key] = asset;
            }
            return asset;
        }

        // The assets of a folder at the path, in name order; or, for an image, its slices when a
        // "<image>.slices" file lists them (one name per line), else the image itself.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + ":" + path;
            if (folderCache.TryGetValue(key, out Object[] cached))
            {
                return Array.ConvertAll(cached, o => (T)o);
            }
            List<T> assets = new List<T>();
            string[] extensions = ExtensionsFor(typeof(T));
            string folder = FindFolder(path);
            if (folder != null)
            {
                List<string> files = new List<string>(Directory.GetFiles(folder));
                files.Sort(NaturalCompare);
                foreach (string file in files)
                {
                    if (Array.IndexOf(extensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                    {
                        T asset = FromFile(typeof(T), Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file), Path.GetExtension(file)) as T;
                        if (asset != null)
                        {
                            assets.Add(asset);
                        }
                    }
                }
            }
            else
            {
                T single = Load<T>(path);
                string image = typeof(T) == typeof(Sprite) ? FindFile(path, ImageExtensions) : null;
                string slices = image != null ? Path.ChangeExtension(image, ".slices") : null;
                if (slices != null && File.Exists(slices))
                {
                    Texture2D texture = ((Sprite)(object)single).texture;
                    foreach (string line in File.ReadAllLines(slices))
                    {
                        string trimmed = line.Trim();
                        if (trimmed.Length > 0)
                        {
                            assets.Add((T)(object)new Sprite(trimmed.Split(' ', '\t')[0], texture));
                        }
                    }
                }
                else if (single != null)
                {
                    assets.Add(single);
                }
            }
            folderCache[key] = assets.ToArray();
            return assets.ToArray();
        }

        // Called by Host.Reset.
        internal static void ResetState()
        {
            cache.Clear();
            folderCache.Clear();
            AssetBundle.loaded.Clear();
        }

        internal static string[] ExtensionsFor(Type type)
        {
            if (type == typeof(TextAsset))
            {
                return TextExtensions;
            }
            if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
            {
                return ImageExtensions;
            }
            if (type == typeof(AudioClip))
            {
                return AudioExtensions;
            }
            List<string> all = new List<string>(TextExtensions);
            all.AddRange(ImageExtensions);
            all.AddRange(AudioExtensions);
            return all.ToArray();
        }

        // Makes an asset of the asked type from a file's bytes; null when the file is of another kind.
        internal static Object FromFile(Type type, string name, byte[] data, string extension)
        {
            string ext = extension.ToLowerInvariant();
            bool image = Array.IndexOf(ImageExtensions, ext) >= 0;
            // Loading an image as a plain Object gives a Sprite here, while Unity gives the
            // image's Texture2D, its main asset.
            if (image && (type == typeof(Sprite) || type == typeof(Object)))
            {
                Texture2D texture = ImageConversion.PlaceholderFor(data) ?? new Texture2D(1, 1);
                texture.name = name;
                return new Sprite(name, texture);
            }
            if (image && (type == typeof(Texture2D) || type == typeof(Texture)))
            {
                Texture2D texture = ImageConversion.PlaceholderFor(data) ?? new Texture2D(1, 1);
                texture.name = name;
                return texture;
            }
            if (Array.IndexOf(AudioExtensions, ext) >= 0 && (type == typeof(AudioClip) || type == typeof(Object)))
            {
                return AudioClip.FromWav(name, data);
            }
            if (Array.IndexOf(TextExtensions, ext) >= 0 && (type == typeof(TextAsset) || type == typeof(Object)))
            {
                return new TextAsset(name, data);
            }
            return null;
        }

        // The file at the Resources path with the first of the extensions that exists.
        private static string FindFile(string path, string[] extensions)
        {
            string normal = path.Replace('\\', '/');
            string folder = FindFolder(Path.GetDirectoryName(normal) ?? "");
            if (folder == null)
            {
                return null;
            }
            string stem = Path.GetFileName(normal);
            string[] files = Directory.GetFiles(folder);
            foreach (string extension in extensions)
            {
                foreach (string file in files)
                {
                    if (string.Equals(Path.GetFileName(file), stem + extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        // The folder at a Resources path, each part matched without regard to case.
        private static string FindFolder(string path)
        {
            string current = root;
            if (!Directory.Exists(current))
            {
                return null;
            }
            foreach (string part in path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                string exact = Path.Combine(current, part);
                if (Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }
                string match = null;
                foreach (string dir in Directory.GetDirectories(current))
                {
                    if (string.Equals(Path.GetFileName(dir), part, StringComparison.OrdinalIgnoreCase))
                    {
                        match = dir;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return current;
        }

        // Orders "tile_2" before "tile_10".
        internal static int NaturalCompare(string a, string b)
        {
            int i = 0;
            int j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i;
                    int sj = j;
                    while (i < a.Length && char.IsDigit(a[i]))
                    {
                        i++;
                    }
                    while (j < b.Length && char.IsDigit(b[j]))
                    {
                        j++;
                    }
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    int byNumber = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (byNumber != 0)
                    {
                        return byNumber;
                    }
                }
                else
                {
                    int byChar = char.ToLowerInvariant(a[i]).CompareTo(char.ToLowerInvariant(b[j]));
                    if (byChar != 0)
                    {
                        return byChar;
                    }
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }

    public class TextAsset : Object
    {
        internal readonly byte[] bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            this.bytes = bytes;
        }

        internal TextAsset(string name, string text)
            : this(name, Encoding.UTF8.GetBytes(text ?? ""))
        {
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }

    // A bundle here is a plain zip archive whose entries are the assets, named by their paths.
    public sealed class AssetBundle : Object
    {
        internal static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();

        internal readonly string path;
        private readonly string[] entries;
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        private AssetBundle(string path, string[] entries)
        {
            this.path = path;
            this.entries = entries;
            name = Path.GetFileName(path);
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            string full = Path.GetFullPath(path);
            if (loaded.TryGetValue(full, out AssetBundle known) && known != null)
            {
                // Loading a path that is already loaded gives the same bundle back. Unity logs an
                // error and gives null while a bundle with the same files is still loaded.
                return known;
            }
            List<string> names = new List<string>();
            try
            {
                using ZipArchive zip = ZipFile.OpenRead(full);
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name.Length > 0)
                    {
                        names.Add(entry.FullName.Replace('\\', '/'));
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Unable to read header from archive file: " + path);
                return null;
            }
            AssetBundle bundle = new AssetBundle(full, names.ToArray());
            loaded[full] = bundle;
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            List<string> names = new List<string>();
            foreach (string entry in entries)
            {
                if (!IsScene(entry))
                {
                    names.Add(entry.ToLowerInvariant());
                }
            }
            return names.ToArray();
        }

        public string[] GetAllScenePaths()
        {
            return Array.FindAll(entries, IsScene);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            string entry = FindAsset(name);
            if (entry == null)
            {
                return null;
            }
            string key = typeof(T).FullName + ":" + entry;
            if (assets.TryGetValue(key, out Object found) && found != null)
            {
                return (T)found;
            }
            byte[] data;
            using (ZipArchive zip = ZipFile.OpenRead(path))
            using (Stream stream = zip.GetEntry(entry).Open())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }
            T asset = Resources.FromFile(typeof(T), Path.GetFileNameWithoutExtension(entry), data, Path.GetExtension(entry)) as T;
            if (asset != null)
            {
                assets[key] = asset;
            }
            return asset;
        }

        // Whether a loaded bundle holds the scene, given by name or by path.
        internal static bool HasScene(string scene)
        {
            foreach (AssetBundle bundle in loaded.Values)
            {
                if (bundle.FindScene(scene) != null)
                {
                    return true;
                }
            }
            return false;
        }

        internal string FindScene(string scene)
        {
            foreach (string entry in entries)
            {
                if (IsScene(entry) && (string.Equals(entry, scene, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(entry), scene, StringComparison.OrdinalIgnoreCase)))
                {
                    return entry;
                }
            }
            return null;
        }

        private string FindAsset(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string wanted = name.Replace('\\', '/');
            foreach (string entry in entries)
            {
                if (string.Equals(entry, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            foreach (string entry in entries)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(entry), wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            return null;
        }

        private static bool IsScene(string entry)
        {
            return entry.EndsWith(".unity", StringComparison.OrdinalIgnoreCase);
        }
    }
}
