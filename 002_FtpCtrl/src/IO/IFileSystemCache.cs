/*
 * Read-only view of one remote listing entry: name, path, owner, group, permissions, size, time
 * and link target. Its kind is exposed through ID as a FileType, and entries are serializable and
 * equatable.
 */
using System;
using System.Runtime.Serialization;

namespace FtpCtrl.IO
{
  public interface IFileSystemCache : ISerializable, IEquatable<IFileSystemCache>
  {
    string Group { get; }

    FileType ID { get; }

    string Name { get; }

    string Owner { get; }

    string Path { get; }

    string Permission { get; }

    long Size { get; }

    string SymPath { get; }

    DateTime Time { get; }

    string Type { get; }
  }
}
