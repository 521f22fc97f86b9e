namespace Socks.Internal;

/// <summary>
/// Holds the host-stripping pattern and its replacement text.
/// </summary>
internal static class RegEx
{
    public static class Replace
    {
        /// <summary>
        /// Keeps only the named HOST group: a dotted IPv4, a colon form, or a dotted name.
        /// </summary>
        public const string HOST_s = """^((http|ftp)(s)?\:\/\/|\\\\)?(?<HOST>(([0-9]{1,3}\.){3}[0-9]{1,3}|([a-f0-9]{0,4}\:){4,7}[a-f0-9]{0,4}|(www([0-9]{1,})?\.)?[\w_-]{1,255}(\.[\w_-]{1,255}){1,}))(\/.*?)?$""";

        public const string HOST_r = """${HOST}""";
    }
}
