// Stand-in for the Android device control library (AndroidCtrl): the options of a package install.
namespace AndroidCtrl.ADB.Device.Manager;

/// <summary>
/// The options of a package install; they combine.
/// </summary>
[Flags]
public enum PackageInstallArgs
{
    /// <summary>
    /// No option.
    /// </summary>
    None = 0,

    /// <summary>
    /// Reinstalls an installed package and keeps its data ("-r").
    /// </summary>
    KeepData = 1,

    /// <summary>
    /// Installs the package forward-locked ("-l").
    /// </summary>
    ForwardLocked = 2,

    /// <summary>
    /// Allows test packages ("-t").
    /// </summary>
    TestOnly = 4,

    /// <summary>
    /// Installs on the SD card ("-s").
    /// </summary>
    OnSdCard = 8,

    /// <summary>
    /// Allows a lower version code ("-d").
    /// </summary>
    AllowVersionDowngrade = 16,

    /// <summary>
    /// Grants all runtime permissions ("-g").
    /// </summary>
    GrantAllPermissions = 32
}
