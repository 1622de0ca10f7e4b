// Stand-in for the Java runtime types the project calls through Xamarin's bindings: Java.Lang.Object/Class,
// Java.IO.File/FileOutputStream, Java.Util.UUID/Locale/HashMap and Java.Util.Zip.ZipInputStream (over
// System.IO.Compression). Only the called members, with Java's semantics where the callers rely on them.
using System.Globalization;
using System.IO.Compression;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    public sealed class Class : Object
    {
        internal Type Type { get; }
        private Class(Type type) => Type = type;
        public static Class FromType(Type type) => new(type);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;
        public string Path { get; }
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool Delete()
        {
            if (!System.IO.File.Exists(Path)) return false;
            System.IO.File.Delete(Path);
            return true;
        }
        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream _stream;
        public FileOutputStream(string path, bool append) =>
            _stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public void Close() => _stream.Dispose();
        public override void Dispose() => _stream.Dispose();
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _guid;
        private UUID(Guid guid) => _guid = guid;
        public static UUID FromString(string name) => new(Guid.Parse(name));
        public override bool Equals(object? obj) => obj is UUID other && other._guid == _guid;
        public override int GetHashCode() => _guid.GetHashCode();
        public override string ToString() => _guid.ToString();
    }

    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo _culture;
        private Locale(CultureInfo culture) => _culture = culture;
        public static Locale Default => new(CultureInfo.CurrentUICulture);
        // Java gives "" for the invariant locale; .NET names it "iv".
        public string Language => _culture.Equals(CultureInfo.InvariantCulture) ? "" : _culture.TwoLetterISOLanguageName;
    }

    /// <summary>Named only as a return type (004 IIdentifiable); no member is called.</summary>
    public class HashMap : Java.Lang.Object
    {
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
    }

    /// <summary>Reads the entries of a zip one after another, as Java's ZipInputStream does.</summary>
    public class ZipInputStream : Java.Lang.Object
    {
        private readonly ZipArchive _archive;
        private int _next;
        private Stream? _entry;

        public ZipInputStream(Stream input)
        {
            if (!input.CanSeek)
            {
                var copy = new MemoryStream();
                input.CopyTo(copy);
                input.Dispose();
                copy.Position = 0;
                input = copy;
            }
            _archive = new ZipArchive(input, ZipArchiveMode.Read);
        }

        /// <summary>Moves to the next entry (Java's getNextEntry); null when there is none.</summary>
        public ZipEntry? NextEntry
        {
            get
            {
                CloseEntry();
                if (_next >= _archive.Entries.Count) return null;
                var entry = _archive.Entries[_next++];
                _entry = entry.Open();
                return new ZipEntry();
            }
        }

        /// <summary>Returns -1 at the end of the current entry, as Java does.</summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (_entry is null) return -1;
            if (count == 0) return 0;
            int n = _entry.Read(buffer, offset, count);
            return n == 0 ? -1 : n;
        }

        public void CloseEntry()
        {
            _entry?.Dispose();
            _entry = null;
        }

        public void Close()
        {
            CloseEntry();
            _archive.Dispose();
        }

        public override void Dispose() => Close();
    }
}
