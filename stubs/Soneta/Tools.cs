// Plain stand-in for the enova365 host (Soneta.Tools): the Login's file storage, kept in its
// database.
using Soneta.Business;
using System.Collections.Generic;
using System.IO;

namespace Soneta.Tools
{
    public enum FileStorageMode { EnovaDatabase }

    public class StorageContext(string name)
    {
        public string Name { get; } = name;
    }

    public class FileStorageProvider
    {
        private readonly Database database;

        internal FileStorageProvider(Database database)
        {
            this.database = database;
        }

        public static FileStorageMode Mode { get; set; }

        public IEnumerable<StorageContext> GetContexts(bool all) => new[] { new StorageContext("Wszyscy operatorzy") };

        /// <summary>The file is stored when the stream is closed.</summary>
        public Stream GetStreamWriter(string path, StorageContext context) => new StoredFile(database, path);

        public Stream GetStreamReader(string path) =>
            database.Files.TryGetValue(path, out var bytes) ? new MemoryStream(bytes, false) : throw new FileNotFoundException("Brak pliku.", path);

        private sealed class StoredFile(Database database, string path) : MemoryStream
        {
            protected override void Dispose(bool disposing)
            {
                database.Files[path] = ToArray();
                base.Dispose(disposing);
            }
        }
    }

    public static class StreamExtensions
    {
        public static void CopyToFile(this Stream stream, string path)
        {
            using var file = File.Create(path);
            stream.CopyTo(file);
        }
    }
}
