// Stand-in for the Android device control library (AndroidCtrl): the download of the Android SDK
// platform tools (adb, fastboot). Works for real: it downloads the current archive from the SDK
// repository.
using AndroidCtrl.Internal;

namespace AndroidCtrl.SdkUpdate;

/// <summary>
/// Downloads the current platform tools archive of this computer's system; Progress and
/// IsDownloading changes are announced through PropertyChanged.
/// </summary>
public class SdkPlatformTools : INotify
{
    #region Fields

    /// <summary>
    /// The address the SDK repository serves its archives under.
    /// </summary>
    private const string Repository = "https://dl.google.com/android/repository/";

    private static readonly HttpClient Http = new();

    private bool _isDownloading;
    private double _progress;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="SdkPlatformTools"/>.
    /// </summary>
    /// <param name="absoluteSdkDirectoryPath">The SDK directory on this computer.</param>
    public SdkPlatformTools(string absoluteSdkDirectoryPath)
    {
        if (string.IsNullOrEmpty(absoluteSdkDirectoryPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(absoluteSdkDirectoryPath), typeof(string));

        SdkDirectory = absoluteSdkDirectoryPath;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the file name of the archive for this computer's system, e.g.
    /// "platform-tools-latest-windows.zip".
    /// </summary>
    public string Filename { get; } = $"platform-tools-latest-{(OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "darwin" : "linux")}.zip";

    /// <summary>
    /// Gets a value indicating whether a download runs.
    /// </summary>
    public bool IsDownloading
    {
        get => _isDownloading;
        private set
        {
            if (_isDownloading != value)
            {
                _isDownloading = value;
                OnPropertyChanged(nameof(IsDownloading));
            }
        }
    }

    /// <summary>
    /// Gets the progress of the running download, 0 to 100.
    /// </summary>
    public double Progress
    {
        get => _progress;
        private set
        {
            if (_progress != value)
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
    }

    /// <summary>
    /// Gets the SDK directory given at construction.
    /// </summary>
    public string SdkDirectory { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Downloads the archive as <see cref="Filename"/> into a directory, which is created if
    /// missing. A failed or cancelled download leaves no file behind.
    /// </summary>
    /// <param name="targetDirectory">The directory on this computer, e.g. <see cref="SdkDirectory"/>.</param>
    /// <param name="cancellationToken">Cancels the download.</param>
    /// <returns>True if the archive was written; false if the download failed or was cancelled.</returns>
    public async Task<bool> DownloadAsync(string targetDirectory, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(targetDirectory))
            throw ExFactory.ArgumentNullOrEmpty(nameof(targetDirectory), typeof(string));

        string target = Path.Combine(targetDirectory, Filename);
        Progress = 0;
        IsDownloading = true;

        try
        {
            Directory.CreateDirectory(targetDirectory);
            using (HttpResponseMessage response = await Http.GetAsync(Repository + Filename, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                // Without a length the progress stays 0 until the end.
                long length = response.Content.Headers.ContentLength ?? -1;

                using (Stream source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
                using (FileStream dest = new(target, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await dest.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                        done += read;
                        if (length > 0)
                            Progress = done * 100d / length;
                    }
                }
            }

            Progress = 100;
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException)
        {
            if (File.Exists(target))
                File.Delete(target);
            return false;
        }
        finally
        {
            IsDownloading = false;
        }
    }

    #endregion
}
