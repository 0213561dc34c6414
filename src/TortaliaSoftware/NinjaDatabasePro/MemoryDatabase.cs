using System.Collections.Generic;
using System.IO;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Keeps the database files in memory. Each instance holds its own files, which are gone with it.
    /// </summary>
    public class MemoryDatabase : IStorage
    {
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

        public bool FileExists(string path)
        {
            return _files.ContainsKey(path);
        }

        public Stream OpenFile(string path)
        {
            byte[] content;
            if (!_files.TryGetValue(path, out content))
            {
                content = new byte[0];
                _files[path] = content;
            }
            MemoryFile file = new MemoryFile(this, path);
            file.Write(content, 0, content.Length);
            file.Position = 0;
            return file;
        }

        public void DeleteFile(string path)
        {
            _files.Remove(path);
        }

        public void CopyFile(string sourcePath, string destinationPath)
        {
            _files[destinationPath] = (byte[])_files[sourcePath].Clone();
        }

        /// <summary>
        /// An open file: a copy of the content that is stored back on every flush and on close.
        /// </summary>
        private class MemoryFile : MemoryStream
        {
            private readonly MemoryDatabase _owner;
            private readonly string _path;

            public MemoryFile(MemoryDatabase owner, string path)
            {
                _owner = owner;
                _path = path;
            }

            public override void Flush()
            {
                if (_owner._files.ContainsKey(_path))
                {
                    _owner._files[_path] = ToArray();
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && CanRead)
                {
                    Flush();
                }
                base.Dispose(disposing);
            }
        }
    }
}
