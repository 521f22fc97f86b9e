// Stand-in for the Android device control library (AndroidCtrl): the checksums Hash computes.
namespace AndroidCtrl.Tools;

/// <summary>
/// The checksum algorithm.
/// </summary>
public enum HashMode
{
    /// <summary>
    /// MD5; fit for integrity checks, not tamper resistance.
    /// </summary>
    Md5
}
