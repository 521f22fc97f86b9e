/*
 * Wraps one remote FTP folder and turns server commands and listings into folder and file objects,
 * event reports and recursive copies between local and remote trees. GetItemsRaw reads a whole
 * LIST, MLSD or NLST listing through a data stream. TryParseLine turns each raw line into a cache
 * object, and GetDirectories, GetFiles and GetFileSystemInfos wrap those in FDirectoryInfo or
 * FFileInfo. Most commands first make the parent folder the client's working directory and then
 * send only Name, so they change that shared state. Long operations report a TransferMessage that
 * moves from Pending towards Done, Error or Canceled through the optional handler.
 */
using FtpCtrl.Internal;
using FtpCtrl.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Convert = System.Convert;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Remote folder bound to one FtpSocket. Equality and hashing are left to the base type, so two
    /// instances compare by whatever the base compares.
    /// </summary>
    public sealed class FDirectoryInfo : FFileSystemInfo, IEquatable<FDirectoryInfo>
    {
        /// <summary>
        /// Builds the object without asking the server anything.
        /// </summary>
        public FDirectoryInfo(FtpSocket socket, string remoteDirectory) : this(socket, remoteDirectory, false) { }
        /// <summary>
        /// Empty or null paths are rejected before any normalizing. With preloadInfo set, Refresh
        /// runs at once, so the server round trip happens inside the constructor rather than on
        /// first use.
        /// </summary>
        public FDirectoryInfo(FtpSocket socket, string remoteDirectory, bool preloadInfo) : base(socket)
        {
            if (String.IsNullOrEmpty(remoteDirectory)) {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteDirectory), typeof(string));
            }
            // remote directories are normalized
            FullName = UPath.AdjustDirectory(remoteDirectory);

            // preload info
            if (preloadInfo) {
                Refresh();
            }
        }

        /// <summary>
        /// Builds from an already parsed listing entry, so no server call is made. Only Directory
        /// and SymlinkDirectory entries are accepted; a file entry throws.
        /// </summary>
        public FDirectoryInfo(FtpSocket socket, IFileSystemCache cache) : base(socket, cache)
        {
            // check for a valid directory cache
            if (CacheObj.ID != FileType.Directory && CacheObj.ID != FileType.SymlinkDirectory) {
                throw ExFactory.Argument(nameof(cache), $"The provided {typeof(IFileSystemCache)} is no valid sym-/directory.");
            }
            // remote directories are normalized
            FullName = UPath.AdjustDirectory(CacheObj.Path);
        }

        /// <summary>
        /// The server is probed only when the base type reports no folder, the client is connected
        /// and BlockSocket is not set. The probe is a CWD into FullName, and a 250 counts as
        /// existing. Afterwards a CWD back to Client.WorkingDirectory is sent and its reply is
        /// discarded. Any other reply falls back to the base answer.
        /// </summary>
        public override bool Exists
        {
            get
            {
                if (!base.Exists && Client.IsConnected && !Client.BlockSocket) {
                    if (Client.Send(FtpCmd.CWD, FullName).Equals(ReplyID.R250)) {
                        _ = Client.Send(FtpCmd.CWD, Client.WorkingDirectory);
                        return true;
                    }
                }
                return base.Exists;
            }
        }

        /// <summary>
        /// Reading this property changes the client's working directory to the parent folder, even
        /// when the reply is not 213.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                // The parent folder becomes the working directory so that AVBL can take the bare
                // Name. The text after the 4-character reply code is the decimal byte count, so
                // "213 17" gives 17. Any failure gives -1.
                return Client.ChangeWorkingDirectory(UPath.GetDirectory(FullName)) && Client.Send(FtpCmd.AVBL, Name) is { } r && r.Equals(ReplyID.R213) ? Convert.ToInt64(r.Message[4..], 10) : -1L;
            }
        }

        /// <summary>
        /// Gives null for the root separator and for an empty Name. Otherwise it returns a new, not
        /// preloaded object for the path UPath.GetDirectory gives, so each read builds a fresh
        /// instance.
        /// </summary>
        public FDirectoryInfo? Parent
        {
            get
            {
                return FullName != UPath.DirectorySeparator && !String.IsNullOrEmpty(Name) ? new FDirectoryInfo(Client, UPath.GetDirectory(FullName)) : null;
            }
        }

        /// <summary>
        /// Like FreeSpace, the server query leaves the parent folder as the working directory.
        /// </summary>
        public override long Size
        {
            get
            {
                // The server is only asked with DSIZ when the cache holds no size, which is -1.
                // The reply is read from offset 4 as a decimal number, the same way as FreeSpace.
                if (base.Size == -1L && Client.ChangeWorkingDirectory(UPath.GetDirectory(FullName)) && Client.Send(FtpCmd.DSIZ, Name) is { } r && r.Equals(ReplyID.R213)) {
                    long size = Convert.ToInt64(r.Message[4..], 10);
                    // The cache is written only when the base type reports the folder as existing.
                    // The cast expects CacheObj to be a FileSystemCache. In every other case the
                    // size is still returned but not stored, so the next read asks the server
                    // again.
                    if (base.Exists) { ((FileSystemCache)CacheObj).Size = size; } // update cache
                    return size;
                }
                else {
                    return base.Size;
                }
            }
        }

        public bool Create() => Create(null);
        /// <summary>
        /// Reports Pending, then Done or Error, with no Transfer step in between. MKD is sent with
        /// the bare Name from the parent folder, and both 250 and 257 count as success. PushFrom
        /// and PushFromAsync call the handlerless overload and stop when it returns false.
        /// </summary>
        public bool Create(FileTransferEventHandler transferEventHandler)
        {
            var msg = new TransferMessage(TransferMode.Create, Client.ID, FullName, null, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (Client.ChangeWorkingDirectory(UPath.GetDirectory(FullName)) && Client.Send(FtpCmd.MKD, Name) is { } r && r.Equals(ReplyID.R250, ReplyID.R257)) {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }

            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;

        }

        public override bool Delete() => Delete(null, CancellationToken.None);
        public override bool Delete(FileTransferEventHandler? transferEventHandler) => Delete(transferEventHandler, CancellationToken.None);
        /// <summary>
        /// Reports Pending and Transfer before any command is sent. A server that lists RMDA in its
        /// features removes the whole tree with one command. Otherwise children are removed one by
        /// one, and RMD is sent for the folder itself.
        /// </summary>
        public bool Delete(FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken)
        {
            var msg = new TransferMessage(TransferMode.Delete, Client.ID, FullName, null, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            msg.UpdateState(TransferState.Transfer);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            // recursive directory deletion support
            if (Client.Features.ContainsKey("RMDA")) {
                if (Client.ChangeWorkingDirectory(UPath.GetDirectory(FullName))) {
                    if (Client.Send(FtpCmd.RMDA, Name).Equals(ReplyID.R250)) {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                        return true;
                    }
                }
            } else {
                // Subfolders are deleted depth-first. The first child that fails stops the walk
                // and reports Error for this folder, so the folder itself is kept. A link to a
                // folder is removed like a file, so its target, outside this tree, is kept.
                foreach (var item in GetFileSystemInfos(cancellationToken)) {
                    // A cancel leaves the loop early. The RMD below is still sent for this folder.
                    if (cancellationToken.IsCancellationRequested) { break; }
                    // Only real subfolders, where SymbolicPath is null, are walked recursively,
                    // and they get the same handler and token.
                    if (item is FDirectoryInfo { SymbolicPath: null } di) {
                        if (!di.Delete(transferEventHandler, cancellationToken)) {
                            msg.UpdateState(TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    } else {
                        // A folder link listed as FDirectoryInfo is rebuilt as an FFileInfo from
                        // its FullName, so it is removed with the file delete and not walked.
                        var fi = item as FFileInfo ?? new FFileInfo(Client, item.FullName);
                        if (!fi.Delete(transferEventHandler)) {
                            msg.UpdateState(TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    }
                }

                // RMD is sent only after every child delete returned true. Only a 250 reply counts
                // as success.
                if (Client.ChangeWorkingDirectory(UPath.GetDirectory(FullName))) {
                    if (Client.Send(FtpCmd.RMD, Name).Equals(ReplyID.R250)) {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                        return true;
                    }
                }
            }

            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        public IEnumerable<FDirectoryInfo> GetDirectories() => GetDirectories(CancellationToken.None);
        /// <summary>
        /// Lazy iterator: each enumeration sends a new listing in the current Mode. Only LIST and
        /// MLSD lines are handled; in any other mode nothing is yielded.
        /// </summary>
        public IEnumerable<FDirectoryInfo> GetDirectories(CancellationToken cancellationToken)
        {
            foreach (string line in GetItemsRaw(Mode, cancellationToken)) {
                if (Mode == FtpCmd.LIST) {
                    // check for the first char being the types d, l-d
                    if (Regex.IsMatch(line, RegEx.Match.LIST_directory, RegexOptions.IgnoreCase)) {
                        // ExplicitCapture keeps only the named groups TYPE, SUBTYPE and SYMLINK
                        // that the checks below read.
                        var g = Regex.Match(line, RegEx.Group.LIST, RegexOptions.ExplicitCapture).Groups;
                        if (g["TYPE"].Value == "l") {
                            if (g["SUBTYPE"].Value == "/") {
                                // known directory symlink
                                var r = TryParseLine(line);
                                if (r.Item1) {
                                    // Lines that TryParseLine rejects are dropped silently here
                                    // and in every branch below.
                                    yield return new FDirectoryInfo(Client, r.Item2);
                                }
                            } else if (g["SUBTYPE"].Value == "*") {
                                // symlink that is either a directory or a file
                                continue;
                            } else {
                                // check for symlink
                                if (!String.IsNullOrEmpty(g["SYMLINK"].Value)) {
                                    // we are dealing with a symlinked directory
                                    var r = TryParseLine(line);
                                    if (r.Item1 && r.Item2.ID is FileType.Directory or FileType.SymlinkDirectory) {
                                        yield return new FDirectoryInfo(Client, r.Item2);
                                    }
                                }
                            }
                        } else {
                            // everything else is a default directory
                            var r = TryParseLine(line);
                            if (r.Item1) {
                                yield return new FDirectoryInfo(Client, r.Item2);
                            }
                        }
                    }
                } else if (Mode == FtpCmd.MLSD) {
                    // In MLSD mode the single regex both filters folder lines and supplies the
                    // SYMLINK group, so lines it does not match are skipped.
                    var g = Regex.Match(line, RegEx.MatchGroup.MLSx_directory, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                    if (g.Success) {
                        var m = g.Groups;
                        if (!String.IsNullOrEmpty(m["SYMLINK"].Value)) {
                            // we are dealing with a symlinked directory
                            var r = TryParseLine(line);
                            if (r.Item1 && r.Item2.ID is FileType.Directory or FileType.SymlinkDirectory) {
                                yield return new FDirectoryInfo(Client, r.Item2);
                            }
                        } else {
                            // everything else is a default directory
                            var r = TryParseLine(line);
                            if (r.Item1) {
                                yield return new FDirectoryInfo(Client, r.Item2);
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<FFileInfo> GetFiles() => GetFiles(CancellationToken.None);
        /// <summary>
        /// Mirrors GetDirectories with the opposite choice for links. Links marked '/' are skipped
        /// here, while links marked '*' are listed here as files, because GetDirectories skips
        /// those.
        /// </summary>
        public IEnumerable<FFileInfo> GetFiles(CancellationToken cancellationToken)
        {
            foreach (string line in GetItemsRaw(Mode, cancellationToken)) {
                if (Mode == FtpCmd.LIST) {
                    // check for the first char being the types -, b, c, l, s, p
                    if (Regex.IsMatch(line, RegEx.Match.LIST_file, RegexOptions.IgnoreCase)) {
                        var g = Regex.Match(line, RegEx.Group.LIST, RegexOptions.ExplicitCapture).Groups;
                        if (g["TYPE"].Value == "l") {
                            if (g["SUBTYPE"].Value == "/") {
                                // known directory symlink
                                // we currently want to skip directory symlinks under this signature
                                continue;
                            } else if (g["SUBTYPE"].Value == "*") {
                                // symlink that is either a directory or a file
                                var r = TryParseLine(line);
                                if (r.Item1) {
                                    yield return new FFileInfo(Client, r.Item2);
                                }
                            } else {
                                // check for symlink
                                if (!String.IsNullOrEmpty(g["SYMLINK"].Value)) {
                                    // we are dealing with a symlinked file
                                    var r = TryParseLine(line);
                                    // A link is taken as a file when the parse gives a file or a
                                    // file link.
                                    if (r.Item1 && (r.Item2.ID == FileType.File || r.Item2.ID == FileType.SymlinkFile)) {
                                        yield return new FFileInfo(Client, r.Item2);
                                    }
                                }
                            } 
                        } else {
                            // everything else is a default file
                            var r = TryParseLine(line);
                            if (r.Item1) {
                                yield return new FFileInfo(Client, r.Item2);
                            }
                        }
                    }
                } else if (Mode == FtpCmd.MLSD) {
                    // The file regex both filters MLSD lines and supplies the SYMLINK group used
                    // below.
                    var g = Regex.Match(line, RegEx.MatchGroup.MLSx_file, RegexOptions.IgnoreCase);
                    if (g.Success) {
                        var m = g.Groups;
                        if (!String.IsNullOrEmpty(m["SYMLINK"].Value)) {
                            // we are dealing with a symlinked file
                            var r = TryParseLine(line);
                            if (r.Item1 && (r.Item2.ID == FileType.File || r.Item2.ID == FileType.SymlinkFile)) {
                                yield return new FFileInfo(Client, r.Item2);
                            }
                        } else {
                            // everything else is a default file
                            var r = TryParseLine(line);
                            if (r.Item1) {
                                yield return new FFileInfo(Client, r.Item2);
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<FFileSystemInfo> GetFileSystemInfos() => GetFileSystemInfos(CancellationToken.None);
        /// <summary>
        /// Unlike GetDirectories and GetFiles, no regex prefilter is used. Every line goes straight
        /// to TryParseLine, and the parsed type alone decides between a folder and a file. The
        /// token is checked before each line, so a cancel ends the sequence with no error.
        /// </summary>
        public IEnumerable<FFileSystemInfo> GetFileSystemInfos(CancellationToken cancellationToken)
        {
            foreach (string line in GetItemsRaw(Mode, cancellationToken)) {
                if (cancellationToken.IsCancellationRequested) break;
                var r = TryParseLine(line);
                if (r.Item1) {
                    // Entries whose parsed type is neither a folder kind nor File or SymlinkFile
                    // are dropped.
                    if (r.Item2.ID == FileType.Directory || r.Item2.ID == FileType.SymlinkDirectory) {
                        yield return new FDirectoryInfo(Client, r.Item2);
                    } else if (r.Item2.ID == FileType.File || r.Item2.ID == FileType.SymlinkFile) {
                        yield return new FFileInfo(Client, r.Item2);
                    }
                }
            }
        }

        public IEnumerable<string> GetItemsRaw(FtpCmd mode) => GetItemsRaw(mode, CancellationToken.None);
        public IEnumerable<string> GetItemsRaw(FtpCmd mode, CancellationToken cancellationToken)
        {
            if (mode != FtpCmd.LIST && mode != FtpCmd.MLSD && mode != FtpCmd.NLST) { return Enumerable.Empty<string>(); }
            var items = new List<string>();
            if (Client.ChangeWorkingDirectory(FullName) && Client.SetTransferType(TType.I)) {
                // The command is sent inside the delegate so that OpenDataStream controls when it
                // goes out. r holds the server's reply to it.
                using var st = Client.OpenDataStream(() => Client.Send(mode), out var r);
                // Only 125 or 150 means data is about to flow. With any other reply nothing is
                // read, and the reply handling below decides what is left.
                if (r.Equals(ReplyID.R125, ReplyID.R150)) {
                    // The block covers both the read loop and the final reply read below.
                    // Block(false) is called on both paths.
                    Client.Block(true);
                    int read;
                    // Data is read in 4096-byte chunks into a MemoryStream, so the whole listing
                    // is held in memory before it is decoded.
                    Span<byte> buffer = new byte[4096];
                    using var ms = new MemoryStream();
                    while ((read = st.Read(buffer)) > 0) {
                        // On cancel the client is told to stop the transfer. What was already read
                        // is then dropped by the check below.
                        if (cancellationToken.IsCancellationRequested) { Client.Cancel(); break; }
                        ms.Write(buffer[..read]);
                    }
                    if (!cancellationToken.IsCancellationRequested && ms.Length > 0L) {
                        // Decoding runs once over all the bytes, so a multibyte character split
                        // across two reads is still decoded whole. Empty lines are removed, so the
                        // trailing CRLF adds no empty item.
                        items.AddRange(Client.OutputEncoding.GetString(ms.ToArray()).Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                // The final reply is read even after a cancel or a failed open, so the control
                // channel stays in step with the server, unless the command's own reply was final
                // (a refused command gets no other). The collected lines are only kept on a 226 or
                // 250 reply with no cancel; otherwise the result is empty. The data stream is
                // closed first, as a server may send that reply only after it ends.
                st?.Dispose();
                if (r.C1 > 1 || !Client.GetResponse().Equals(ReplyID.R226, ReplyID.R250) || cancellationToken.IsCancellationRequested) { items.Clear(); }
                Client.Block(false);
            }
            return items;
        }

        public override bool MoveTo(string destination) => MoveTo(destination, null);
        /// <summary>
        /// Works from the parent folder: RNFR with the bare Name must get 350, and RNTO with the
        /// destination must get 250. The destination is passed through UPath.AdjustFile, even
        /// though this object names a folder.
        /// </summary>
        public override bool MoveTo(string destination, FileTransferEventHandler? transferEventHandler)
        {
            if (string.IsNullOrEmpty(destination)) {
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));
            }

            var msg = new TransferMessage(TransferMode.Move, Client.ID, FullName, destination, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            msg.UpdateState(TransferState.Transfer);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (Client.ChangeWorkingDirectory(UPath.GetDirectory(FullName))) {
                if (Client.Send(FtpCmd.RNFR, Name).Equals(ReplyID.R350)) {
                    if (Client.Send(FtpCmd.RNTO, UPath.AdjustFile(destination)).Equals(ReplyID.R250)) {
                        // FullName takes destination exactly as passed in, without the
                        // AdjustDirectory step the constructors apply. Name and later commands
                        // then follow that form.
                        FullName = destination;
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                        return true;
                    }
                }
            }

            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        public bool PullTo(DirectoryInfo destination, CancellationToken cancellationToken = default) => PullTo(destination, null, cancellationToken); 
        /// <summary>
        /// Copies this remote tree into a local folder, depth first. The local folder is created
        /// before the remote Exists check, so it can be left behind empty when the remote folder is
        /// missing. The first child that fails stops the copy and reports Canceled when the token
        /// is set, otherwise Error.
        /// </summary>
        public bool PullTo(DirectoryInfo destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (destination == null) {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(DirectoryInfo));
            }

            var msg = new TransferMessage(TransferMode.Pull, Client.ID, FullName, destination?.FullName, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (!destination.Exists) { destination.Create(); destination.Refresh(); }  // create destination directory
            if (destination.Exists && Exists) {
                foreach (var item in GetFileSystemInfos(cancellationToken)) {
                    if (item is FDirectoryInfo di) {
                        // Entries whose local path would fall outside destination are skipped
                        // without an error event.
                        if (GetLocalPath(destination, di.Name) is not { } dirPath) { continue; }
                        if (!di.PullTo(new DirectoryInfo(dirPath), transferEventHandler, cancellationToken)) {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    } else if (item is FFileInfo fi) {
                        if (GetLocalPath(destination, fi.Name) is not { } filePath) { continue; }
                        if (!fi.PullTo(new FileInfo(filePath), transferEventHandler, cancellationToken)) {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    }
                }

                // A cancel that stopped the listing early leaves the loop with no failing child,
                // and it is reported as Canceled below.
                if (!cancellationToken.IsCancellationRequested) {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                    return true;
                }
            }

            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        public Task<bool> PullToAsync(DirectoryInfo destination, CancellationToken cancellationToken = default) => PullToAsync(destination, null, cancellationToken);
        /// <summary>
        /// Async form of PullTo with one difference in order: the remote Exists check runs before
        /// the local folder is created. Listing and Exists still run synchronously on the calling
        /// thread; only the child transfers are awaited.
        /// </summary>
        public async Task<bool> PullToAsync(DirectoryInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (destination == null) {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(DirectoryInfo));
            }

            var msg = new TransferMessage(TransferMode.Pull, Client.ID, FullName, destination.FullName, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (destination is not null && Exists) {
                if (!destination.Exists) { destination.Create(); destination.Refresh(); }  // create destination directory
                if (destination.Exists) {
                    foreach (var item in GetFileSystemInfos(cancellationToken)) {
                        if (item is FDirectoryInfo di) {
                            if (GetLocalPath(destination, di.Name) is not { } dirPath) { continue; }
                            if (!await di.PullToAsync(new DirectoryInfo(dirPath), transferEventHandler, cancellationToken).ConfigureAwait(false)) {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                                return false;
                            }
                        } else if (item is FFileInfo fi) {
                            if (GetLocalPath(destination, fi.Name) is not { } filePath) { continue; }
                            if (!await fi.PullToAsync(new FileInfo(filePath), transferEventHandler, cancellationToken).ConfigureAwait(false)) {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                                return false;
                            }
                        }
                    }

                    if (!cancellationToken.IsCancellationRequested) {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                        return true;
                    }
                }
            }

            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        public bool PushFrom(DirectoryInfo source, CancellationToken cancellationToken = default) => PushFrom(source, null, cancellationToken);
        /// <summary>
        /// Copies a local tree up, depth first. The remote folder must first be created by Create;
        /// if that fails, nothing is copied. Only the direct entries of source are listed at each
        /// level, and each subfolder recurses with a new remote object under FullName.
        /// </summary>
        public bool PushFrom(DirectoryInfo source, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (source == null) {
                throw ExFactory.ArgumentNull(nameof(source), typeof(DirectoryInfo));
            }

            var msg = new TransferMessage(TransferMode.Push, Client.ID, source?.FullName, FullName, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (Create()) {
                foreach (var item in source.GetFileSystemInfos()) {
                    // A cancel between entries ends the loop. The check after it then reports
                    // Canceled and returns false.
                    if (cancellationToken.IsCancellationRequested) break;
                    if (item is DirectoryInfo di) {
                        if (!new FDirectoryInfo(Client, UPath.Combine(FullName, di.Name)).PushFrom(di, transferEventHandler, cancellationToken)) {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    } else if (item is FileInfo fi) {
                        if (!new FFileInfo(Client, UPath.Combine(FullName, fi.Name)).PushFrom(fi, transferEventHandler, cancellationToken)) {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    }
                }

                if (!cancellationToken.IsCancellationRequested) {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                    return true;
                }
            }

            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        public Task<bool> PushFromAsync(DirectoryInfo source, CancellationToken cancellationToken = default) => PushFromAsync(source, null, cancellationToken);
        /// <summary>
        /// Async twin of PushFrom. Create and the local listing still run synchronously; each child
        /// push is awaited in order, not in parallel.
        /// </summary>
        public async Task<bool> PushFromAsync(DirectoryInfo source, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (source == null) {
                throw ExFactory.ArgumentNull(nameof(source), typeof(DirectoryInfo));
            }

            var msg = new TransferMessage(TransferMode.Push, Client.ID, source?.FullName, FullName, TransferState.Pending, -1L, 0);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (Create()) {
                foreach (var item in source.GetFileSystemInfos()) {
                    if (cancellationToken.IsCancellationRequested) break;
                    if (item is DirectoryInfo di) {
                        if (!await new FDirectoryInfo(Client, UPath.Combine(FullName, di.Name)).PushFromAsync(di, transferEventHandler, cancellationToken).ConfigureAwait(false)) {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    } else if (item is FileInfo fi) {
                        if (!await new FFileInfo(Client, UPath.Combine(FullName, fi.Name)).PushFromAsync(fi, transferEventHandler, cancellationToken).ConfigureAwait(false)) {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                            return false;
                        }
                    }
                }

                if (!cancellationToken.IsCancellationRequested) {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                    return true;
                }
            }

            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Renames within the same parent folder. The root, names that contain a separator, and "."
        /// or ".." give false with no server call.
        /// </summary>
        public override bool Rename(string newName)
        {
            if (string.IsNullOrEmpty(newName)) {
                throw ExFactory.ArgumentNullOrEmpty(nameof(newName), typeof(string));
            }

            if (FullName == UPath.DirectorySeparator || newName.Contains(UPath.DirectorySeparator, StringComparison.Ordinal) || newName is "." or "..") {
                return false;
            }

            var target = new FDirectoryInfo(Client, UPath.Combine(UPath.GetDirectory(FullName), newName));
            // An existing target gives false instead of letting RNTO overwrite or fail. This
            // Exists check can itself send a CWD probe.
            if (target.Exists) { return false; }
            // MoveTo receives the target's normalized FullName, so after success this object holds
            // that normalized form.
            return MoveTo(target.FullName);
        }

        /// <summary>
        /// Returns whether the CWD into FullName succeeded.
        /// </summary>
        public bool SetAsWorkingDirectory() => Client.ChangeWorkingDirectory(FullName);

        /// <summary>
        /// Maps a remote entry name to a local path strictly below destination, or gives null. With
        /// destination /tmp/out, root becomes /tmp/out/. A name resolving to /tmp/out/a.txt is
        /// longer than root and starts with it, so it is kept. A result of /tmp/x or /tmp/out
        /// itself fails the length or prefix test and gives null. The comparison is ordinal.
        /// </summary>
        private static string? GetLocalPath(DirectoryInfo destination, string name)
        {
            string basePath = Path.GetFullPath(destination.FullName);
            string root = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(basePath, UPath.NormalizePath(name)));
            return path.Length > root.Length && path.StartsWith(root, StringComparison.Ordinal) ? path : null;
        }

        /// <summary>
        /// Try to parse the supplied server output into a <see cref="FDirectoryInfo"/> object using <see cref="TryParseLine(string, string, FtpCmd)"/>.
        /// </summary>
        /// <returns><see cref="Tuple{T1, T2}"/></returns>
        public Tuple<bool, IFileSystemCache> TryParseLine(string rawItem) => TryParseLine(FullName, rawItem, Mode);
        /// <summary>
        /// A null argument gives false; everything else is left to the base comparison.
        /// </summary>
        public bool Equals(FDirectoryInfo? item)
        {
            if (item is null) {
                return false;
            }
            return base.Equals(item);
        }
        /// <summary>
        /// Any object that is not an FDirectoryInfo becomes null through the as cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as FDirectoryInfo);
        }
        /// <summary>
        /// Kept equal to the base hash so that it agrees with Equals, which also goes to the base.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Two null operands are equal, and a null operand against a non-null one is not.
        /// </summary>
        public static bool operator ==(FDirectoryInfo? left, FDirectoryInfo? right)
        {
            if (left is not null) {
                return left.Equals(right);
            }
            else {
                return right is null;
            }
        }
        /// <summary>
        /// Defined as the negation of ==, so the null rules above apply too.
        /// </summary>
        public static bool operator !=(FDirectoryInfo left, FDirectoryInfo right)
        {
            return !(left == right);
        }
    }
}
