using System.IO;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Where the database keeps its files. Every file operation of the database goes through it.
    /// </summary>
    public interface IStorage
    {
        /// <summary>
        /// True if the file exists.
        /// </summary>
        bool FileExists(string path);

        /// <summary>
        /// Opens the file for reading and writing, creating it (and its directory) when missing.
        /// </summary>
        Stream OpenFile(string path);

        /// <summary>
        /// Deletes the file if it exists.
        /// </summary>
        void DeleteFile(string path);

        /// <summary>
        /// Copies a file, replacing the destination.
        /// </summary>
        void CopyFile(string sourcePath, string destinationPath);
    }
}
