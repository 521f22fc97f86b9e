/*
 * Downloads the platform tools archive into a given SDK directory through the inherited
 * DownloadAsync, driven by commands a view can bind to. IDownload deletes any earlier copy of the
 * file, creates _cts and subscribes ProgressEventHandler so that inherited Progress changes reach
 * the taskbar. It undoes both once the download ends, fails or is cancelled. ICancel and Dispose
 * only signal _cts, so the running IDownload call is the one that reports the cancellation and
 * cleans up. Every taskbar change goes through its dispatcher, since code after the awaited
 * download may run on a pool thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;
using AndroidCtrl.SdkUpdate;
using AndroidCtrlUI.Internal;
using SharedUI.XTools;

namespace AndroidCtrlUI.SdkUpdate;

/// <summary>
/// Downloads the platform tools into the SDK directory it is given, mirroring progress in the
/// taskbar and supporting cancellation through _cts.
/// </summary>
public sealed class SdkUpdaterModel : SdkPlatformTools, IDisposable
{
    /// <summary>
    /// Set on the first Dispose, so later calls do nothing.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Exists only while a download runs: it is null before the first download and after each one
    /// ends, which the null-conditional checks below rely on.
    /// </summary>
    private CancellationTokenSource _cts;

    private ICommand _iCancel;
    private ICommand _iDownload;
    private ICommand _iOpenLink;

    public SdkUpdaterModel(string absoluteSdkDirectoryPath) : base(absoluteSdkDirectoryPath)
    {
    }

    /// <summary>
    /// Starts idle with no progress; IDownload switches it to Normal only for the length of a
    /// download.
    /// </summary>
    public TaskbarItemInfo TaskbarInfo
    {
        get;
    } = new()
    {
        ProgressState = TaskbarItemProgressState.None,
        ProgressValue = 0D
    };

    public void Dispose()
    {
        if (!_disposed)
        {
            _disposed = true;

            // A null _cts compares as not true, so with no download running the null-conditional
            // makes the Cancel call a no-op.
            if (_cts?.IsCancellationRequested != true)
            {
                _cts?.Cancel();
            }

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Enabled only while IsDownloading is true; it just requests cancellation and leaves the
    /// messages and cleanup to IDownload.
    /// </summary>
    public ICommand ICancel => _iCancel ??= new UICommand(p =>
    {
        if (_cts?.IsCancellationRequested != true)
        {
            _cts?.Cancel();
        }
    }, p => IsDownloading);

    public ICommand IDownload => _iDownload ??= new UICommandSemiAsync(async p =>
    {
        if (!IsDownloading)
        {
            Exception ex = null;
            string filePath = Path.Combine(SdkDirectory, Filename);

            // The target is the inherited Filename inside SdkDirectory; if deleting an old copy
            // fails, the error is shown and nothing is downloaded.
            if (File.Exists(filePath))
            {
                try { File.Delete(filePath); }
                catch (DirectoryNotFoundException exception) { ex = exception; }
                catch (UnauthorizedAccessException exception) { ex = exception; }
                catch (IOException exception) { ex = exception; }
            }

            if (ex != null)
            {
                _ = MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }

            else
            {
                TaskbarInfo.Dispatcher.Invoke(new Action(() =>
                {
                    TaskbarInfo.ProgressState = TaskbarItemProgressState.Normal;
                }));

                // Subscribed only for this download and removed below, so repeated downloads don't
                // stack handlers.
                PropertyChanged += ProgressEventHandler;
                _cts = new CancellationTokenSource();

                try
                {
                    // ConfigureAwait(false) lets the rest of this method continue off the UI
                    // thread, which is why the taskbar changes below are marshalled through the
                    // dispatcher.
                    if (await DownloadAsync(SdkDirectory, _cts.Token).ConfigureAwait(false))
                    {
                        _ = MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("sdk_update_success"), Filename, filePath), Helper.GetString("sdk_update"), MessageBoxButton.OK, MessageBoxImage.Information);

                        try
                        {
                            // On success, opens the SDK directory through the shell; failures to
                            // open it are swallowed so they don't turn a successful download into
                            // an error.
                            _ = Process.Start(new ProcessStartInfo(SdkDirectory) { UseShellExecute = true });
                        }

                        catch (FileNotFoundException)
                        {
                        }

                        catch (Win32Exception)
                        {
                        }
                    }

                    else
                    {
                        _ = MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("sdk_update_fail"), Filename), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                catch (NotSupportedException exception)
                {
                    _ = MessageBox.Show(exception.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

                catch (WebException exception)
                {
                    _ = MessageBox.Show(exception.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

                catch (Exception exception)
                {
                    // A cancelled download is reported below; any other failure is shown here.
                    if (!_cts.IsCancellationRequested)
                    {
                        _ = MessageBox.Show(exception.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // Checked after every outcome, so a cancel shows this message whether
                // DownloadAsync returned false or threw.
                if (_cts.IsCancellationRequested)
                {
                    _ = MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("sdk_update_cancel"), Filename), Helper.GetString("sdk_update"), MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Disposes the token source while it is still referenced, then clears the field so
                // ICancel and Dispose see no running download.
                using (_cts)
                {
                }

                _cts = null;

                PropertyChanged -= ProgressEventHandler;

                // Returns the taskbar to its starting state, ready for the next download.
                TaskbarInfo.Dispatcher.Invoke(new Action(() =>
                {
                    TaskbarInfo.ProgressValue = 0D;
                    TaskbarInfo.ProgressState = TaskbarItemProgressState.None;
                }));
            }
        }
    }, p => !IsDownloading);

    public ICommand IOpenLink => _iOpenLink ??= new UICommand(p =>
    {
        General.OpenInBrowser("https://developer.android.com/studio/releases/platform-tools");
    });

    /// <summary>
    /// Runs on whichever thread raises PropertyChanged; a Progress of 45 becomes 0.45 on the 0-to-1
    /// scale that ProgressValue uses.
    /// </summary>
    private void ProgressEventHandler(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Progress))
        {
            TaskbarInfo.Dispatcher.Invoke(new Action(() =>
            {
                TaskbarInfo.ProgressValue = Progress / 100D;
            }));
        }
    }
}
