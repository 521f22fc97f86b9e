using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FtpCtrl.Internal;
using FtpCtrl.Sockets;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Wraps one remote file path. Most members issue FTP commands on the shared client, so reading
    /// a property such as Size or Exists can cost a server round trip.
    /// </summary>
    public sealed class FFileInfo : FFileSystemInfo, IEquatable<FFileInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FFileInfo"/> class, which acts as a wrapper
        /// class for a file path on FTP.
        /// </summary>
        /// <param name="socket">The client socket.</param>
        /// <param name="remoteFile">The absolute or relative remote file path.</param>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="socket"/> or
        /// <paramref name="remoteFile"/> is null or empty.</exception>
        public FFileInfo(FtpSocket socket, [DisallowNull] string remoteFile)
            : this(socket, remoteFile, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FFileInfo"/> class, which acts as a wrapper
        /// class for a file path on FTP.
        /// </summary>
        /// <param name="socket">The client socket.</param>
        /// <param name="remoteFile">The absolute or relative remote file path.</param>
        /// <param name="preloadInfo">
        /// <see langword="true"/> to execute a <see cref="Refresh"/> call to initialize the
        /// remote file information right away; otherwise, <see langword="false"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="socket"/> or
        /// <paramref name="remoteFile"/> is null or empty.</exception>
        public FFileInfo(FtpSocket socket, [DisallowNull] string remoteFile, bool preloadInfo)
            : base(socket)
        {
            if (string.IsNullOrEmpty(remoteFile))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteFile), typeof(string));
            }

            // FullName is assigned before the optional Refresh so that call works on the adjusted
            // path.
            FullName = UPath.AdjustFile(remoteFile);

            if (preloadInfo)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FFileSystemInfo"/> class.
        /// </summary>
        /// <param name="socket">The client socket.</param>
        /// <param name="cache">The cache object.</param>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="socket"/> or
        /// <paramref name="cache"/> is null or empty.</exception>
        /// <exception cref="ArgumentException">Thrown if the <paramref name="cache"/>
        /// is invalid.</exception>
        public FFileInfo(FtpSocket socket, IFileSystemCache cache)
            : base(socket, cache)
        {
            // Only caches describing a plain file or a symlinked file are accepted; a directory
            // cache is rejected here, not later.
            if (CacheObj.ID != FileType.File && CacheObj.ID != FileType.SymlinkFile)
            {
                throw ExFactory.Argument(nameof(cache), $"The provided {typeof(IFileSystemCache)} is no valid sym-/file.");
            }

            FullName = UPath.AdjustFile(CacheObj.Path);
        }

        /// <summary>
        /// Gets an instance of the parent directory.
        /// </summary>
        public FDirectoryInfo Directory => new FDirectoryInfo(Client, DirectoryName!);

        /// <summary>
        /// Gets a string representing the directory's full path.
        /// </summary>
        public string? DirectoryName => UPath.GetDirectory(FullName);

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <remarks>Cached state is "stale" after the first request. Use <see cref="Refresh"/> to
        /// update the information.</remarks>
        public override bool Exists
        {
            get
            {
                // Existence is derived from Size, so reading Exists may send a SIZE command when
                // no size is cached. A value of -1 means the size is unknown or the SIZE request
                // failed.
                return Size != -1;
            }
        }

        /// <summary>
        /// Gets a string representing the file's extension.
        /// </summary>
        public string? Extension
        {
            get
            {
                // Only the part after the last dot counts. "a.tar.gz" gives "gz", "README" gives
                // an empty string, and ".bashrc" splits into ["", "bashrc"], so it gives "bashrc".
                // A null Name also gives an empty string.
                string[] split = Name?.Split('.') ?? Array.Empty<string>();
                return (split.Length <= 1) ? string.Empty : split[^1];
            }
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override long Size
        {
            get
            {
                // The server is asked only while the cached size is still -1. The working
                // directory must change first because SIZE is sent with the bare file name. If the
                // directory change fails, no command is sent.
                if ((base.Size == -1) && Client.ChangeWorkingDirectory(DirectoryName))
                {
                    // A 213 reply carries the size after the three-digit code and a space. For
                    // "213 1024", the slice from index 4 gives "1024", which parses to 1024.
                    Reply callInfo = Client.Send(FtpCmd.SIZE, Name);

                    if (callInfo.Equals(ReplyID.R213) &&
                        long.TryParse(callInfo.Message![4..], out long value))
                    {
                        // update cache if exists
                        if (base.Exists)
                        {
                            ((FileSystemCache)CacheObj!).Size = value;
                        }

                        return value;
                    }
                }

                // Reached when the reply is not 213 or the number does not parse, so the result
                // stays the cached value, normally -1.
                return base.Size;
            }
        }

        /// <summary>
        /// Creates a file.
        /// </summary>
        /// <returns>A new file, opened with read/write access.</returns>
        public FFileStream Create() => OpenWrite();

        /// <summary>
        /// Creates a new file, writes a string to the file, and then closes the file. Returned
        /// <see cref="StreamWriter"/> uses UTF-8 encoding without a byte order mark (BOM).
        /// </summary>
        /// <returns>A new <see cref="StreamWriter"/> for writing to the file using the default UTF-8
        /// encoding.</returns>
        public StreamWriter CreateText() => new StreamWriter(OpenWrite(), Helper.UTF8);

        /// <summary>
        /// Creates a new file, writes a string to the file, and then closes the file.
        /// </summary>
        /// <param name="encoding">The <see cref="Encoding"/> to use.</param>
        /// <returns>A new <see cref="StreamWriter"/> for writing to the file using the specified
        /// encoding.</returns>
        public StreamWriter CreateText(Encoding encoding) => new StreamWriter(OpenWrite(), encoding);

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override bool Delete() => Delete(null);

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override bool Delete(FileTransferEventHandler? transferEventHandler)
        {
            // Reading Size here may itself send SIZE before DELE. The Pending event is raised
            // before any delete command is sent.
            TransferMessage transferInfo = new(
                TransferMode.Delete,
                Client.ID,
                FullName!,
                null,
                TransferState.Pending,
                Size,
                0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            // The operation starts right away; 001 lists an item when its Transfer state arrives.
            transferInfo.UpdateState(TransferState.Transfer);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            // DELE is sent with the bare name, so it needs the parent directory as the working
            // directory. A failed directory change falls through to the Error event.
            if (Client.ChangeWorkingDirectory(DirectoryName))
            {
                // Only a 250 reply counts as deleted. Any other code reports Error and returns
                // false without throwing.
                if (Client.Send(FtpCmd.DELE, Name).Equals(ReplyID.R250))
                {
                    transferInfo.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                    return true;
                }
            }

            transferInfo.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            return false;
        }

        /// <summary>
        /// Gets the modified date and time of the file.
        /// </summary>
        /// <returns>The date and time if the request was succeeded; otherwise, <see langword="null"/>.
        /// </returns>
        public string? GetDateTime()
        {
            // MDTM also uses the bare name and therefore depends on the working directory.
            if (Client.ChangeWorkingDirectory(DirectoryName))
            {
                Reply response = Client.Send(FtpCmd.MDTM, Name);

                // The first run of exactly 14 digits in the reply is taken, laid out as
                // YYYYMMDDhhmmss. If no such run exists, the Value of the failed group is an empty
                // string, not null. null is returned only when the command itself fails.
                if (response.Equals(ReplyID.R213))
                {
                    // MDTM <space> <pathname> <CRLF>
                    // 213        <UTC time>   <CRLF>
                    return Regex.Match(response.Message!, RegEx.Group.MDTM_date).Groups["DATETIME"].Value;
                }
            }

            return default;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override bool MoveTo(string destination) => MoveTo(destination, null);

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        [SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "Undecided leftover enumeration")]
        public override bool MoveTo(string destination, FileTransferEventHandler? transferEventHandler)
        {
            // Null and empty destinations throw, while every server-side failure returns false.
            if (string.IsNullOrEmpty(destination))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));
            }

            TransferMessage transferInfo = new(
                TransferMode.Move,
                Client.ID,
                FullName!,
                destination,
                TransferState.Pending,
                Size,
                0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            // The operation starts right away; 001 lists an item when its Transfer state arrives.
            transferInfo.UpdateState(TransferState.Transfer);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            // RNFR is sent with the bare name, and RNTO with the destination exactly as given. A
            // relative destination is therefore resolved by the server against this file's
            // directory.
            if (Client.ChangeWorkingDirectory(DirectoryName))
            {
                // RNTO is only sent after RNFR is answered with 350. Any other reply ends the move
                // as Error.
                if (Client.Send(FtpCmd.RNFR, Name).Equals(ReplyID.R350))
                {
                    if (Client.Send(FtpCmd.RNTO, destination).Equals(ReplyID.R250))
                    {
                        // adjust own filename; a relative destination lies in the old directory,
                        // as the server resolved it there
                        FullName = UPath.AdjustFile(destination.StartsWith(UPath.DirectorySeparator, StringComparison.Ordinal)
                            ? destination : UPath.Combine(DirectoryName!, destination));

                        transferInfo.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                        return true;
                    }
                }
            }

            transferInfo.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            return false;
        }

        /// <summary>
        /// Opens a <see cref="FFileStream"/> on the file with the specified FTP access.
        /// </summary>
        /// <param name="access">
        /// One of the enumeration values that determines the FTP access rights.
        /// </param>
        /// <returns>A <see cref="Stream"/> object that represents the opened file
        /// on the FTP server.</returns>
        public FFileStream Open(FFileAccess access) => new FFileStream(Client, FullName!, access);

        /// <summary>
        /// Opens a <see cref="FFileStream"/> on the file with the specified FTP access from the
        /// specified resume offset.
        /// </summary>
        /// <param name="access">
        /// One of the enumeration values that determines the FTP access rights.
        /// </param>
        /// <param name="resumeOffset">The resume offset.</param>
        /// <returns>A <see cref="Stream"/> object that represents the opened file
        /// on the FTP server.</returns>
        public FFileStream Open(FFileAccess access, long resumeOffset) => new(Client, FullName!, access, resumeOffset);

        /// <summary>
        /// Creates a read-only <see cref="FFileStream"/>.
        /// </summary>
        /// <returns>A new read-only <see cref="FFileStream"/> object.</returns>
        public FFileStream OpenRead() => new FFileStream(Client, FullName!, FFileAccess.Read);

        /// <summary>
        /// Creates a <see cref="StreamReader"/> with UTF-8 encoding that reads from an existing
        /// text file.
        /// </summary>
        /// <returns>A new <see cref="StreamReader"/> with UTF-8 encoding.</returns>
        public StreamReader OpenText() => new StreamReader(OpenRead(), Helper.UTF8);

        /// <summary>
        /// Creates a <see cref="StreamReader"/> with the specified encoding that reads from an
        /// existing text file.
        /// </summary>
        /// <param name="encoding">The <see cref="Encoding"/> to apply to the contents of the file.</param>
        /// <returns>A new <see cref="StreamReader"/> with the specified encoding.</returns>
        public StreamReader OpenText(Encoding encoding) => new StreamReader(OpenRead(), encoding);

        /// <summary>
        /// Creates a write-only <see cref="FFileStream"/>.
        /// </summary>
        /// <returns>A new write-only <see cref="FFileStream"/> object.</returns>
        public FFileStream OpenWrite() => new FFileStream(Client, FullName!, FFileAccess.Write);

        /// <summary>
        /// <inheritdoc cref="PullTo(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public bool PullTo(FileInfo destination,
            CancellationToken cancellationToken = default) => PullTo(destination, false, null, cancellationToken);

        /// <summary>
        /// <inheritdoc cref="PullTo(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public bool PullTo(FileInfo destination, FileTransferEventHandler transferEventHandler,
            CancellationToken cancellationToken = default) => PullTo(destination, false, transferEventHandler, cancellationToken);

        /// <summary>
        /// Downloads the file from the FTP server to the local file system.
        /// </summary>
        /// <param name="destination">
        /// A <see cref="FileInfo"/> object, representing the local destination of the file.
        /// </param>
        /// <param name="resume">
        /// Resumes an in-progress download of the local file using the byte offset
        /// from the <paramref name="destination"/>.
        /// </param>
        /// <param name="transferEventHandler">
        /// The method that will handle transfer events.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token used to propagate notification that this operation
        /// should be canceled.
        /// </param>
        /// <returns><see langword="true"/> if the transfer completed without errors and cancellation;
        /// otherwise, <see langword="false"/>.</returns>
        public bool PullTo(FileInfo destination, bool resume, FileTransferEventHandler? transferEventHandler,
            CancellationToken cancellationToken = default)
        {
            // The null check must come first because the transfer message reads
            // destination.FullName.
            if (destination == null)
            {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(FileInfo));
            }

            // The reported total is the remote size, which may trigger a SIZE command. It is -1 if
            // that request fails.
            TransferMessage transferInfo = new(
                TransferMode.Pull,
                Client.ID,
                FullName!,
                destination?.FullName,
                TransferState.Pending,
                Size,
                0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));

            try
            {
                using (FileStream destinationStream = destination!.Open(resume ? FileMode.OpenOrCreate : FileMode.Create, System.IO.FileAccess.Write))
                {
                    // An offset of -1 opens the remote stream without a resume offset. With
                    // resume, the current local length is passed as the offset.
                    using (FFileStream sourceStream = Open(FFileAccess.Read, resume ? destinationStream.Length : -1))
                    {
                        transferInfo.UpdateState(TransferState.Transfer);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                        if (resume)
                        {
                            // The local write position follows the position the remote stream
                            // reports after opening, so both streams continue at the same byte.
                            destinationStream.Seek(sourceStream.Position, SeekOrigin.Begin);
                        }

                        // The copy is expected to set the final state on transferInfo. Only a Done
                        // state leads to a true result below.
                        sourceStream.CopyTo(destinationStream, transferInfo, cancellationToken);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (InvalidOperationException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                // A transfer cut short by a cancel ends without 226, so closing its stream throws
                // this in place of the cancel.
                transferInfo.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            }
            catch (NotSupportedException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                transferInfo.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }

            // Refresh is needed so Exists reflects the file written during this call rather than
            // the state cached before it.
            destination!.Refresh();
            if (transferInfo.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                return true;
            }

            // cleanup
            if (destination!.Exists)
            {
                destination.Delete();
            }

            // The final event is raised only after the cleanup, so handlers see the file already
            // removed.
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            return false;
        }

        /// <summary>
        /// <inheritdoc cref="PullToAsync(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public Task<bool> PullToAsync(FileInfo destination,
            CancellationToken cancellationToken = default) => PullToAsync(destination, false, null, cancellationToken);

        /// <summary>
        /// <inheritdoc cref="PullToAsync(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public Task<bool> PullToAsync(FileInfo destination, FileTransferEventHandler? transferEventHandler,
            CancellationToken cancellationToken = default) => PullToAsync(destination, false, transferEventHandler, cancellationToken);

        /// <summary>
        /// Asynchronously downloads the file from the FTP server to the local file system.
        /// </summary>
        /// <param name="destination">
        /// A <see cref="FileInfo"/> object, representing the local destination of the file.
        /// </param>
        /// <param name="resume">
        /// Resumes an in-progress download of the local file using the byte offset
        /// from the <paramref name="destination"/>.
        /// </param>
        /// <param name="transferEventHandler">
        /// The method that will handle transfer events.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token used to propagate notification that this operation
        /// should be canceled.
        /// </param>
        /// <returns>
        /// A task representing the transfer Tasks that represent the current state of the task.
        /// <see langword="true"/> if the file was transferred successfully; otherwise,
        /// <see langword="false"/>
        /// </returns>
        [SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "Undecided leftover enumeration")]
        public async Task<bool> PullToAsync(FileInfo destination, bool resume, FileTransferEventHandler? transferEventHandler,
            CancellationToken cancellationToken = default)
        {
            // This asynchronous variant follows the same steps and state rules as PullTo.
            if (destination == null)
            {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(FileInfo));
            }

            TransferMessage transferInfo = new(
                TransferMode.Pull,
                Client.ID,
                FullName!,
                destination?.FullName,
                TransferState.Pending,
                Size,
                0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));

            try
            {
                using (FileStream destinationStream = destination!.Open(resume ? FileMode.OpenOrCreate : FileMode.Create, System.IO.FileAccess.Write))
                {
                    using (FFileStream sourceStream = Open(FFileAccess.Read, resume ? destinationStream.Length : -1))
                    {
                        transferInfo.UpdateState(TransferState.Transfer);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                        if (resume)
                        {
                            destinationStream.Seek(sourceStream.Position, SeekOrigin.Begin);
                        }

                        // ConfigureAwait(false) lets the code after the copy, including the final
                        // event, run on a thread-pool thread rather than the caller's context.
                        await sourceStream.CopyToAsync(destinationStream, transferInfo, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (InvalidOperationException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                transferInfo.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            }
            catch (NotSupportedException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                transferInfo.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }

            // Refresh before the Done check so Exists reflects the file just written.
            destination!.Refresh();
            if (transferInfo.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                return true;
            }

            // cleanup
            if (destination!.Exists)
            {
                destination.Delete();
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            return false;
        }

        /// <summary>
        /// <inheritdoc cref="PushFrom(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public bool PushFrom(FileInfo source, CancellationToken cancellationToken = default) => PushFrom(source, false, null, cancellationToken);

        /// <summary>
        /// <inheritdoc cref="PushFrom(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public bool PushFrom(FileInfo source, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default) => PushFrom(source, false, transferEventHandler, cancellationToken);

        /// <summary>
        /// Uploads to the FTP server from the local file system.
        /// </summary>
        /// <param name="source">
        /// A <see cref="FileInfo"/> object, representing the local source of the file.
        /// </param>
        /// <param name="resume">
        /// Resumes an in-progress upload of the remote file using the byte offset
        /// from the size of the remote file.
        /// </param>
        /// <param name="transferEventHandler">
        /// The method that will handle transfer events.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token used to propagate notification that this operation
        /// should be canceled.
        /// </param>
        /// <returns><see langword="true"/> if the transfer completed without errors and cancellation;
        /// otherwise, <see langword="false"/>.</returns>
        public bool PushFrom(FileInfo source, bool resume, FileTransferEventHandler? transferEventHandler,
            CancellationToken cancellationToken = default)
        {
            // The null check must come first because the transfer message reads source.Length and
            // source.FullName.
            if (source == null)
            {
                throw ExFactory.ArgumentNull(nameof(source), typeof(FileInfo));
            }

            // For uploads, the reported total is the local file length. Reading Length throws if
            // the local file does not exist, and that happens before the try block, so this
            // exception is not converted to an Error state.
            TransferMessage transferInfo = new(
                TransferMode.Push,
                Client.ID,
                source?.FullName,
                FullName!,
                TransferState.Pending,
                source.Length,
                0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            // Set once the remote file is opened for writing; only then is there a partial upload
            // to remove.
            bool stored = false;

            try
            {
                // The source is opened with FileShare.Read, so other readers may open it during
                // the upload, but writers may not.
                using (FileStream sourceStream = source.Open(FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
                {
                    // With resume, the remote length is passed as the offset. Without resume, -1
                    // opens the remote stream without an offset.
                    using (FFileStream destinationStream = Open(FFileAccess.Write, resume ? Size : -1))
                    {
                        stored = true;
                        transferInfo.UpdateState(TransferState.Transfer);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                        if (resume)
                        {
                            // The local read position follows the position the remote stream
                            // reports, so only the remaining bytes are sent.
                            sourceStream.Seek(destinationStream.Position, SeekOrigin.Begin);
                        }

                        // For an empty source, no copy runs. The state is set directly, and only
                        // an already requested cancellation turns it into Canceled.
                        if (sourceStream.Length > 0)
                        {
                            destinationStream.CopyFrom(sourceStream, transferInfo, cancellationToken);
                        }
                        else
                        {
                            // Cancellation is only sampled here, so a zero-length upload never
                            // throws OperationCanceledException.
                            transferInfo.UpdateState(cancellationToken.IsCancellationRequested ?
                                TransferState.Canceled : TransferState.Done);
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (InvalidOperationException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                transferInfo.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            }
            catch (NotSupportedException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                transferInfo.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }

            if (transferInfo.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                return true;
            }

            // cleanup
            if (stored)
            {
                Delete();
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            return false;
        }

        /// <summary>
        /// <inheritdoc cref="PushFromAsync(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public Task<bool> PushFromAsync(FileInfo source,
            CancellationToken cancellationToken = default) => PushFromAsync(source, false, null, cancellationToken);

        /// <summary>
        /// <inheritdoc cref="PushFromAsync(FileInfo, bool, FileTransferEventHandler?, CancellationToken)"/>
        /// </summary>
        public Task<bool> PushFromAsync(FileInfo source, FileTransferEventHandler? transferEventHandler,
            CancellationToken cancellationToken = default) => PushFromAsync(source, false, transferEventHandler, cancellationToken);

        /// <summary>
        /// Asynchronously uploads to the FTP server from the local file system.
        /// </summary>
        /// <param name="source">
        /// A <see cref="FileInfo"/> object, representing the local source of the file.
        /// </param>
        /// <param name="resume">
        /// Resumes an in-progress upload of the remote file using the byte offset
        /// from the size of the remote file.
        /// </param>
        /// <param name="transferEventHandler">
        /// The method that will handle transfer events.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token used to propagate notification that this operation
        /// should be canceled.
        /// </param>
        /// <returns>
        /// A task representing the transfer Tasks that represent the current state of the task.
        /// <see langword="true"/> if the file was transferred successfully; otherwise,
        /// <see langword="false"/>
        /// </returns>
        [SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "Undecided leftover enumeration")]
        public async Task<bool> PushFromAsync(FileInfo source, bool resume, FileTransferEventHandler? transferEventHandler,
            CancellationToken cancellationToken = default)
        {
            // This asynchronous variant follows the same steps and state rules as PushFrom.
            if (source == null)
            {
                throw ExFactory.ArgumentNull(nameof(source), typeof(FileInfo));
            }

            TransferMessage transferInfo = new(
                TransferMode.Push,
                Client.ID,
                source?.FullName,
                FullName!,
                TransferState.Pending,
                source.Length,
                0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            bool stored = false;

            try
            {
                using (FileStream sourceStream = source.Open(FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
                {
                    using (FFileStream destinationStream = Open(FFileAccess.Write, resume ? Size : -1))
                    {
                        stored = true;
                        transferInfo.UpdateState(TransferState.Transfer);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                        if (resume)
                        {
                            sourceStream.Seek(destinationStream.Position, SeekOrigin.Begin);
                        }

                        if (sourceStream.Length > 0)
                        {
                            // ConfigureAwait(false) means the code after the copy, including the
                            // final event and the remote delete, may run on a thread-pool thread.
                            await destinationStream.CopyFromAsync(sourceStream, transferInfo, cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            transferInfo.UpdateState(cancellationToken.IsCancellationRequested ?
                                TransferState.Canceled : TransferState.Done);
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (InvalidOperationException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                transferInfo.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            }
            catch (NotSupportedException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                transferInfo.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                transferInfo.UpdateState(TransferState.Error);
            }

            if (transferInfo.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
                return true;
            }

            // cleanup
            if (stored)
            {
                Delete();
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, transferInfo));
            return false;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override bool Rename(string newName)
        {
            // Null or empty names throw, while every other rejection returns false.
            if (string.IsNullOrEmpty(newName))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(newName), typeof(string));
            }

            // implicit no move
            if (newName.Contains(UPath.DirectorySeparator, StringComparison.Ordinal) ||
                newName == "." || newName == "..")
            {
                return false;    // no exceptions
            }

            // ok, the given input seems to be a filename
            FFileInfo target = new(Client, UPath.Combine(DirectoryName!, newName));

            // newName should be free
            return !target.Exists && MoveTo(target.FullName);
        }

        /// <summary>
        /// Checks whether the properties of two <see cref="FFileInfo" /> objects are identical.
        /// </summary>
        /// <param name="item">The <see cref="FFileInfo" /> object to check against.</param>
        /// <returns><see langword="true"/> if the base properties, the <see cref="FFileInfo.DirectoryName" /> and
        /// <see cref="FFileInfo.Extension" /> property values of the <paramref name="item" /> and the
        /// current object are identical; otherwise <see langword="false"/>.</returns>
        public bool Equals(FFileInfo? item)
        {
            // Equality requires the base comparison plus matching directory and extension strings.
            // The string comparisons are ordinal and case-sensitive.
            return (item != null) &&
                base.Equals(item) &&
                DirectoryName == item.DirectoryName &&
                Extension == item.Extension;
        }

        /// <summary>
        /// <inheritdoc cref="Equals(FFileInfo?)"/>
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        [SuppressMessage("Usage", "CA1062:Validate arguments of public methods", Justification = "Checked by 'as'")]
        public override bool Equals(object? obj) => Equals(obj as FFileInfo);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // hash integer overflow is ignored
            int hash = base.GetHashCode() * 235 +
                       DirectoryName?.GetHashCode(StringComparison.Ordinal) ?? 0;
            return hash * 235 +
                   Extension?.GetHashCode(StringComparison.Ordinal) ?? 0;
        }

        /// <summary>
        /// <inheritdoc cref="Equals(FFileInfo?)"/>
        /// </summary>
        /// <remarks>Performs a quick check for null.</remarks>
        public static bool operator ==(FFileInfo? left, FFileInfo? right)
        {
            // A null left operand equals only a null right operand. A non-null left operand with a
            // null right operand compares false through Equals.
            return (left is not null) ? left.Equals(right) : right is null;
        }

        /// <summary>
        /// Checks whether the properties of two <see cref="FFileInfo"/> objects are not identical.
        /// </summary>
        public static bool operator !=(FFileInfo? left, FFileInfo? right) => !(left == right);
    }
}
