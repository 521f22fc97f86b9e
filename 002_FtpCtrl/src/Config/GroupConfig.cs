/*
 * Configuration entry for a group node, tagged CfgType.Group, with an Expanded flag that defaults
 * to true and takes part in equality and hashing.
 */
namespace FtpCtrl.Config
{
  public sealed class GroupConfig : ConfigItem
  {
    /// <summary>
    /// A three-argument call binds here rather than to the optional-parameter overload, and both
    /// leave Expanded true.
    /// </summary>
    public GroupConfig(long id, long group, string name)
      : base(CfgType.Group, id, group, name)
    {
      Expanded = true;
    }

    public GroupConfig(long id, long group, string name, bool expanded = true)
      : base(CfgType.Group, id, group, name)
    {
      Expanded = expanded;
    }

    public bool Expanded { get; set; }

    public bool Equals(GroupConfig other)
    {
      if (other == null)
        return false;

      return base.Equals(other) && other.Expanded == Expanded;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as GroupConfig);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode() * 167 + Expanded.GetHashCode();
    }
  }
}
