// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageContainer, which MonoGame does not have.
// A container is a real folder (see StorageDevice); every path the game gives is relative to it.
// Like the Windows folders XNA saved into, names are matched without regard to case.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string displayName, string folder)
        {
            DisplayName = displayName;
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string DisplayName { get; private set; }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(Find(directory));
        }

        public Stream CreateFile(string file)
        {
            string path = Find(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            string path = Find(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Open(path, mode);
        }

        public void DeleteFile(string file)
        {
            File.Delete(Find(file));
        }

        /// <summary>The files of the container that match a pattern ("dir/" or "dir/*.tea"), as paths in it.</summary>
        public string[] GetFileNames(string searchPattern)
        {
            string directory = Path.GetDirectoryName(searchPattern) ?? "";
            string pattern = Path.GetFileName(searchPattern);
            string path = Find(directory);
            if (!Directory.Exists(path))
                return new string[0];
            return Directory.GetFiles(path, pattern == "" ? "*" : pattern)
                .Select(f => Path.Combine(directory, Path.GetFileName(f))).ToArray();
        }

        public void Dispose()
        {
        }

        // The path in this folder of a relative name, taking each part that exists in another case.
        string Find(string name)
        {
            string path = folder;
            foreach (string part in name.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(path, part);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(path))
                {
                    string match = Directory.EnumerateFileSystemEntries(path)
                        .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                    if (match != null)
                        next = match;
                }
                path = next;
            }
            return path;
        }
    }
}
