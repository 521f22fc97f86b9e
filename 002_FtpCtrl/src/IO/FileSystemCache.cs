using System;
using System.Runtime.Serialization;

namespace FtpCtrl.IO
{
    /// <summary>
    /// One parsed directory entry of a LIST or MLSx listing.
    /// </summary>
    public sealed class FileSystemCache : IFileSystemCache
    {
        public FileSystemCache(string name, string path, string symPath, FileType id, string type, string permission, string owner, string group, long size, DateTime time)
        {
            Name = name;
            Path = path;
            SymPath = symPath;
            ID = id;
            Type = type;
            Permission = permission;
            Owner = owner;
            Group = group;
            Size = size;
            Time = time;
        }

        public string Group { get; }

        public FileType ID { get; }

        public string Name { get; }

        public string Owner { get; }

        public string Path { get; }

        public string Permission { get; }

        public long Size { get; set; }

        public string SymPath { get; }

        public DateTime Time { get; }

        public string Type { get; }

        public bool Equals(IFileSystemCache? other) => other is not null && ID == other.ID && Path == other.Path;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Name), Name);
            info.AddValue(nameof(Path), Path);
            info.AddValue(nameof(SymPath), SymPath);
            info.AddValue(nameof(ID), (int)ID);
            info.AddValue(nameof(Type), Type);
            info.AddValue(nameof(Permission), Permission);
            info.AddValue(nameof(Owner), Owner);
            info.AddValue(nameof(Group), Group);
            info.AddValue(nameof(Size), Size);
            info.AddValue(nameof(Time), Time);
        }
    }
}
