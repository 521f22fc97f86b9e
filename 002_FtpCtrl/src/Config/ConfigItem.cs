/*
 * Base type for configuration entries identified by a type, an ID, a group ID and a name. Equals,
 * GetHashCode, == and != use all four values, while CompareTo and the <, <=, > and >= operators
 * compare only the names, ignoring case, so two items can order as equal yet not be equal. Derived
 * classes extend disposal by overriding Dispose(bool).
 */
using FtpCtrl.Internal;
using System;
namespace FtpCtrl.Config;
/// <summary>
/// Represents a configuration item.
/// </summary>
public abstract class ConfigItem : INotify, IComparable<ConfigItem>, IEquatable<ConfigItem>, IDisposable
{
    #region Protected Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigItem"/> class.
    /// </summary>
    /// <param name="type">
    /// The type of the configuration item.
    /// </param>
    /// <param name="id">
    /// The ID of the configuration item (Must be unique).
    /// </param>
    /// <param name="group">
    /// The ID of the configuration item that this item belongs to.
    /// </param>
    /// <param name="name">
    /// The name of the configuration item (It can be duplicate).
    /// </param>
    protected ConfigItem(CfgType type, long id, long group, string? name)
    {
        Group = group;
        ID = id;
        Name = name;
        // Type has no setter, so it is fixed here; Group, ID and Name stay writable afterwards.
        Type = type;
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Runs derived cleanup through Dispose(true), then tells the garbage collector not to finalize
    /// this instance.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
    #region Protected Virtual Methods
    /// <summary>
    /// Empty here; derived classes override it to release their resources when disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }
    #endregion
    #region Public Properties
    /// <summary>
    /// Changing Group, ID or Name changes Equals and GetHashCode, so an item should not be changed
    /// while it is a key in a hashed collection.
    /// </summary>
    public long Group { get; set; }
    public long ID { get; set; }
    public string? Name { get; set; }
    public CfgType Type { get; }
    #endregion
    #region CompareTo
    public int CompareTo(ConfigItem? item)
    {
        if (item is null)
        {
            return 1;
        }
        // Ordinal and case-insensitive, so "ftp" and "FTP" give 0; a null Name sorts before any
        // non-null name, and a null item (above) sorts before any instance.
        return String.Compare(Name, item.Name, StringComparison.OrdinalIgnoreCase);
    }
    #endregion
    #region Equals
    public bool Equals(ConfigItem? other)
    {
        if (other is null)
        {
            return false;
        }
        return (
            other.Group == Group &&
            other.ID == ID &&
            other.Name == Name &&
            other.Type == Type
        );
    }
    public override bool Equals(object? obj)
    {
        // A non-ConfigItem object becomes null through as, so the result is false.
        return Equals(obj as ConfigItem);
    }
    #endregion
    #region GetHashCode
    public override int GetHashCode()
    {
        int hash = 2546;
        unchecked
        {
            hash *= 167;
            hash += Group.GetHashCode();
            hash *= 167;
            hash += ID.GetHashCode();
            hash = (hash + Name?.GetHashCode(StringComparison.Ordinal)) ?? 0;
            hash *= 167;
            hash += Type.GetHashCode();
        }
        return hash;
    }
    #endregion
    #region Equals & Not Equals
    public static bool operator ==(ConfigItem? left, ConfigItem? right)
    {
        if (left is not null)
        {
            return left.Equals(right);
        }
        // Two null references are equal; null and an instance are not.
        return (right is null);
    }
    public static bool operator !=(ConfigItem? left, ConfigItem? right)
    {
        return !(left == right);
    }
    #endregion
    #region Less Than & Greater Than
    public static bool operator <(ConfigItem? left, ConfigItem? right)
    {
        if (left is not null)
        {
            return left.CompareTo(right) < 0;
        }
        // With null on the left, the result is true only when right is an instance.
        return (right is not null);
    }
    public static bool operator <=(ConfigItem? left, ConfigItem? right)
    {
        return (left is null || left.CompareTo(right) <= 0);
    }
    public static bool operator >(ConfigItem? left, ConfigItem? right)
    {
        return (left is not null && left.CompareTo(right) > 0);
    }
    public static bool operator >=(ConfigItem? left, ConfigItem? right)
    {
        if (left is not null)
        {
            return left.CompareTo(right) >= 0;
        }
        return (right is null);
    }
    #endregion
}
