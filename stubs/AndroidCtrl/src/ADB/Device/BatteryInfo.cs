// Stand-in for the Android device control library (AndroidCtrl): the battery report of a device
// ("dumpsys battery"). Plain data.
namespace AndroidCtrl.ADB.Device;

/// <summary>
/// The battery report of a device.
/// </summary>
public sealed class BatteryInfo
{
    /// <summary>
    /// Gets a value indicating whether a charger is plugged in.
    /// </summary>
    public bool AC { get; }

    /// <summary>
    /// Gets the current, in ampere.
    /// </summary>
    public double Current { get; }

    /// <summary>
    /// Gets the health code (1 unknown to 7 cold).
    /// </summary>
    public int Health { get; }

    /// <summary>
    /// Gets the charge level, out of <see cref="Scale"/>.
    /// </summary>
    public int Level { get; }

    /// <summary>
    /// Gets a value indicating whether a battery is present.
    /// </summary>
    public bool Present { get; }

    /// <summary>
    /// Gets the full-charge level.
    /// </summary>
    public int Scale { get; }

    /// <summary>
    /// Gets the status code (1 unknown to 5 full).
    /// </summary>
    public int Status { get; }

    /// <summary>
    /// Gets the battery technology (e.g. "Li-ion").
    /// </summary>
    public string Technology { get; }

    /// <summary>
    /// Gets the temperature, in tenths of a degree Celsius.
    /// </summary>
    public int Temperature { get; }

    /// <summary>
    /// Gets a value indicating whether a USB host is plugged in.
    /// </summary>
    public bool USB { get; }

    /// <summary>
    /// Gets the voltage, in volt.
    /// </summary>
    public double Voltage { get; }

    /// <summary>
    /// Gets a value indicating whether a wireless charger is in use.
    /// </summary>
    public bool Wireless { get; }
}
