using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using FtpCtrl.Internal;
using FtpCtrl.Sockets;

namespace FtpCtrl.IO
{
    /// <summary>
    ///     Represents a defined stream of a filesystem with a FTP/FTPS/SFTP connection for remote files.
    ///     <para>Normale maximum for Buffer size in transferring: <see cref="DMAX" />.</para>
    /// </summary>
    public sealed class FFileStream : Stream
    {
        /// <summary>
        ///     Sets a maximum of defined transfer bytes amount (64 KB).
        /// </summary>
        private const int DMAX = 65536; // default max

        /// <summary>
        /// This is the starting offset plus every byte read or written through this stream. It is
        /// never reset.
        /// </summary>
        private long _pos;

        private readonly string _path;
        private readonly Stream _stream;
        private readonly FtpSocket _soc;
        /// <inheritdoc />
        public FFileStream(FtpSocket socket, string filepath, FFileAccess access) : this(socket, filepath, access, -1)
        {
        }

        /// <summary>
        ///     Object for a defined stream of a filesystem with a FTP/FTPS/SFTP connection for remote files.
        /// </summary>
        public FFileStream(FtpSocket socket, string filepath, FFileAccess access, long resumeOffset)
        {
            // Length stays -1 for write streams, because SIZE is asked only on the read path.
            Length = -1;

            _soc = socket ?? throw ExFactory.ArgumentNull(nameof(socket), typeof(FtpSocket));

            _path = filepath;
            if (string.IsNullOrEmpty(_path))
                throw ExFactory.ArgumentNullOrEmpty(nameof(filepath), typeof(string));

            // The socket changes to the file's directory first, so SIZE, RETR and STOR can be sent
            // with the bare file name.
            if (!socket.ChangeWorkingDirectory(UPath.GetDirectory(_path))) throw ExFactory.IO($"The {nameof(FtpSocket)} for {_soc.ID} isn't connected or blocked.");

            var name = UPath.GetName(_path);
            if (access == FFileAccess.Read)
            {
                CanRead = true;
                CanWrite = false;

                // Binary mode is set before SIZE, so the reported size is the byte count of the
                // stored file.
                if (!_soc.SetTransferType(TType.I)) throw ExFactory.IO($"The transfer type on {_soc.ID} for {_path} couldn't be switched to binary mode.");

                var reply = _soc.Send(FtpCmd.SIZE, name);
                // The first four characters of the message are skipped before parsing, so "213
                // 1048576" gives a Length of 1048576. Any other reply, or text that is not a whole
                // number, throws.
                if (!reply.Equals(ReplyID.R213) || !long.TryParse(reply.Message[4..], out var size))
                    throw ExFactory.IO($"Couldn't stat {_path} on {_soc.ID}");

                Length = size;

                // REST is sent only for a positive offset, so zero or a negative value starts the
                // position at 0. It must precede RETR.
                if (resumeOffset > 0)
                {
                    if (!_soc.Send(FtpCmd.REST, resumeOffset.ToString(NumberFormatInfo.InvariantInfo)).Equals(ReplyID.R350))
                        throw ExFactory.IO($"Couldn't resume from offset {resumeOffset} for {_path} on {_soc.ID}");

                    // Position starts at the resume offset, so it reports an absolute file offset
                    // rather than the bytes moved by this stream. For example, resuming at 1000
                    // and reading 500 bytes gives a Position of 1500.
                    _pos = resumeOffset;
                }

                // The RETR send is passed to OpenDataStream as a delegate, and rep holds the reply
                // that send produced. A null stream throws before any reply is checked.
                if ((_stream = _soc.OpenDataStream(() => _soc.Send(FtpCmd.RETR, name), out var rep)) is null) throw ExFactory.IO($"The data stream on {_soc.ID} for {_path} couldn't be opened.");

                // Both 125 and 150 are accepted as the start of the transfer; any other reply
                // throws.
                if (!rep.Equals(ReplyID.R125, ReplyID.R150)) throw ExFactory.IO($"Couldn't retrive {_path} on {_soc.ID}");

                // The control socket stays blocked for the life of this stream; Close lifts it
                // with Block(false) on both its success and failure paths, but only while the
                // socket is still connected.
                _soc.Block(true);
            }
            else if (access == FFileAccess.Write)
            {
                CanRead = false;
                CanWrite = true;

                if (!_soc.SetTransferType(TType.I)) throw ExFactory.IO($"The transfer type on {_soc.ID} for {_path} couldn't be switched to binary mode.");

                if (resumeOffset > 0)
                {
                    if (!_soc.Send(FtpCmd.REST, resumeOffset.ToString(NumberFormatInfo.InvariantInfo)).Equals(ReplyID.R350))
                        throw ExFactory.IO($"Couldn't resume from offset {resumeOffset} for {_path} on {_soc.ID}");

                    _pos = resumeOffset;
                }

                // The STOR send is passed to OpenDataStream as a delegate, and rep holds its
                // reply.
                if ((_stream = _soc.OpenDataStream(() => _soc.Send(FtpCmd.STOR, name), out var rep)) is null) throw ExFactory.IO($"The data stream on {_soc.ID} for {_path} couldn't be opened.");

                if (!rep.Equals(ReplyID.R125, ReplyID.R150)) throw ExFactory.IO($"Couldn't store {_path} on {_soc.ID}");

                // This blocks the socket the same way as the read path, and Close releases it.
                _soc.Block(true);
            }
        }

        /// <inheritdoc />
        ~FFileStream()
        {
            // The finalizer passes false, so only base.Dispose runs; neither the data stream nor
            // the socket is touched from this path.
            Dispose(false);
        }

        #region Override methods

        /// <inheritdoc />
        protected override void Dispose(bool dispose)
        {
            if (dispose)
            {
                Close();
                // If Close throws, this line and base.Dispose are skipped, and the data stream is
                // not disposed here.
                _stream?.Dispose();
            }
            base.Dispose(dispose);
        }

        /// <inheritdoc />
        public override bool CanRead { get; }

        /// <inheritdoc />
        public override bool CanSeek => false;

        /// <inheritdoc />
        public override bool CanTimeout => _stream.CanTimeout;

        /// <inheritdoc />
        public override bool CanWrite { get; }

        /// <summary>
        ///     Gets the total bytes of the remote <see cref="FFileStream"/>.
        /// </summary>
        public override long Length { get; }

        /// <summary>
        ///     Gets or sets the positionn of the transferring <see cref="FFileStream"/>.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public override long Position
        {
            get => _pos;
            // Seeking is not supported, so the only way to start away from 0 is the constructor's
            // resumeOffset.
            set => throw ExFactory.NotSupportedSeek(null, typeof(FFileStream));
        }

        /// <inheritdoc />
        public override int ReadTimeout
        {
            get => _stream.ReadTimeout;
            set => _stream.ReadTimeout = value;
        }

        /// <inheritdoc />
        public override int WriteTimeout
        {
            get => _stream.WriteTimeout;
            set => _stream.WriteTimeout = value;
        }

        /// <inheritdoc />
        public override void Close()
        {
            // The data channel is flushed and closed before the final reply is read, because the
            // server sends its transfer-complete reply after the data connection ends. A closed
            // data stream means this stream was closed before, and its reply is already read.
            if (!_stream.CanRead && !_stream.CanWrite) return;
            _stream.Flush();
            // An SSL/TLS data stream ends with a close_notify, or servers take an upload as cut.
            (_stream as SslStream)?.ShutdownAsync().GetAwaiter().GetResult();
            _stream.Close();

            // With a disconnected or null socket no reply is read and Block(false) is not called.
            if (_soc?.IsConnected ?? false)
            {
                // Any reply other than 226 still unblocks the socket before throwing, so the
                // control connection is not left locked.
                if(!_soc.GetResponse().Equals(ReplyID.R226))
                {
                    _soc.Block(false);
                    throw ExFactory.IO($"The {typeof(FFileStream)} couldn't get closed correctly");
                }

                _soc.Block(false);
            }
        }

        /// <inheritdoc />
        /// <remarks>
        ///     The <paramref name="source"/> <see cref="Stream"/> doen't support Seek, it is not the same as setting the <see cref="Stream"/> Position to <c>0</c>!
        /// </remarks>
        public void CopyFrom(Stream source, CancellationToken cancellationToken = default) => CopyFrom(source, DMAX, cancellationToken);
        /// <inheritdoc />
        /// <param name="bufferSize">
        ///     The maximal <see cref="int"/> value to transfer on one transaction.
        ///     <para>The FTP standard session packet is <see cref="byte"/>, but in build the Default of <see cref="DMAX"/></para>
        /// </param>
        public void CopyFrom(Stream source, Int32 bufferSize, CancellationToken cancellationToken = default)
        {
            if (source is null)
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            if (!source.CanRead)
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));

            int read;
            // One buffer of bufferSize bytes is allocated per call; the default is DMAX, which is
            // 65536. Only buffer[..read] is written, so a short read never sends stale bytes.
            Span<byte> buffer = new byte[bufferSize];
            // Cancellation is checked before each read, so a block that has already been read is
            // always written before the loop stops.
            while (!cancellationToken.IsCancellationRequested && (read = source.Read(buffer)) > 0)
                Write(buffer[..read]);

            // On cancellation the socket is told to cancel before the exception is thrown, so the
            // remote transfer is stopped as well as the local loop.
            if (cancellationToken.IsCancellationRequested)
                _soc.Cancel();

            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        ///     Copies the <paramref name="source"/> <see cref="Stream"/> to the target file of FTP/SFTP and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public void CopyFrom(Stream source, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyFrom(source, DMAX, transferMessage, cancellationToken);
        /// <summary>
        ///     Copies the <paramref name="source"/> <see cref="Stream"/> to the target file of FTP/SFTP and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public void CopyFrom(Stream source, Int32 bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (source is null)
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));

            if (transferMessage is null)
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            if (!source.CanRead)
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));

            int read;
            Span<byte> buffer = new byte[bufferSize];
            while (!cancellationToken.IsCancellationRequested && (read = source.Read(buffer)) > 0)
            {
                Write(buffer[..read]);

                // Progress is reported after each block using Position, so it includes any resume
                // offset.
                transferMessage.UpdateProgress(Position);
            }

            if (cancellationToken.IsCancellationRequested)
                _soc.Cancel();

            // The state is reported before the exception, so a listener sees Cancelled even though
            // the call then throws.
            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        ///     Asynchronously copies the <paramref name="source"/> <see cref="Stream"/> to the target file of FTP/SFTP.
        /// </summary>
        /// <remarks>
        ///     The <paramref name="source"/> <see cref="Stream"/> doen't support Seek, it is not the same as setting the <see cref="Stream"/> Position to <c>0</c>!
        /// </remarks>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public Task CopyFromAsync(Stream source, CancellationToken cancellationToken = default) => CopyFromAsync(source, DMAX, cancellationToken);
        /// <summary>
        ///     Asynchronously copies the <paramref name="source"/> <see cref="Stream"/> to the target file of FTP/SFTP.
        /// </summary>
        /// <param name="bufferSize">
        ///     The maximal <see cref="int"/> value to transfer on one transaction.
        ///     <para>The FTP standard session packet is <see cref="byte"/>, but in build the Default of <see cref="DMAX"/></para>
        /// </param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task CopyFromAsync(Stream source, Int32 bufferSize, CancellationToken cancellationToken = default)
        {
            if (source is null)
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            if (!source.CanRead)
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));

            int read;
            Memory<byte> buffer = new byte[bufferSize];
            // Cancellation is left to ReadAsync and WriteAsync through the token; no _soc.Cancel
            // call is made here.
            while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                await WriteAsync(buffer[..read], cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        ///     Asynchronously copies the <paramref name="source"/> <see cref="Stream"/> to the target file of FTP/SFTP and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public Task CopyFromAsync(Stream source, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyFromAsync(source, DMAX, transferMessage, cancellationToken);
        /// <summary>
        ///     Asynchronously copies the <paramref name="source"/> <see cref="Stream"/> to the target file of FTP/SFTP and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task CopyFromAsync(Stream source, Int32 bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (source is null)
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));

            if (transferMessage is null)
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            if (!source.CanRead)
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));

            int read;
            Memory<byte> buffer = new byte[bufferSize];
            while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await WriteAsync(buffer[..read], cancellationToken).ConfigureAwait(false);

                transferMessage.UpdateProgress(Position);
            }

            // The state is reported only when the loop ends without an exception. If ReadAsync or
            // WriteAsync throws on cancellation, no state is reported.
            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
        }

        /// <inheritdoc />
        public void CopyTo(Stream destination, CancellationToken cancellationToken = default) => CopyTo(destination, DMAX, cancellationToken);
        /// <inheritdoc />
        /// <param name="bufferSize">
        ///     The maximal <see cref="int"/> value to transfer on one transaction.
        ///     <para>The FTP standard session packet is <see cref="byte"/>, but in build the Default of <see cref="DMAX"/></para>
        /// </param>
        public void CopyTo(Stream destination, Int32 bufferSize, CancellationToken cancellationToken = default)
        {
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(Stream));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!destination.CanWrite)
                throw ExFactory.NotSupportedWrite(nameof(destination), typeof(Stream));

            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            int read;
            Span<byte> buffer = new byte[bufferSize];
            // The loop ends when Read returns 0, which is the end of the remote data, or when
            // cancellation is seen before the next read.
            while (!cancellationToken.IsCancellationRequested && (read = Read(buffer)) > 0)
                destination.Write(buffer[..read]);

            // On cancellation the socket is told to cancel before the exception is thrown.
            if (cancellationToken.IsCancellationRequested)
                _soc.Cancel();

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        ///     Copies the target file of FTP/SFTP to the target <see cref="Stream"/> and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public void CopyTo(Stream destination, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyTo(destination, DMAX, transferMessage, cancellationToken);
        /// <summary>
        ///     Copies the target file of FTP/SFTP to the target <see cref="Stream"/> and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public void CopyTo(Stream destination, Int32 bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(Stream));

            if (transferMessage is null)
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!destination.CanWrite)
                throw ExFactory.NotSupportedWrite(nameof(destination), typeof(Stream));

            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            int read;
            Span<byte> buffer = new byte[bufferSize];
            while (!cancellationToken.IsCancellationRequested && (read = Read(buffer)) > 0)
            {
                destination.Write(buffer[..read]);

                // Position counts from the resume offset, so progress is the absolute number of
                // bytes of the remote file reached.
                transferMessage.UpdateProgress(Position);
            }

            if (cancellationToken.IsCancellationRequested)
                _soc.Cancel();

            // Cancelled is reported before ThrowIfCancellationRequested, so the listener is told
            // before the exception.
            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        ///     Asynchronously copies the target file of FTP/SFTP to the target <see cref="Stream"/> and reports the progress to the transfer message.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public Task CopyToAsync(Stream destination, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyToAsync(destination, DMAX, transferMessage, cancellationToken);
        /// <summary>
        ///     Asynchronously copies the target file of FTP/SFTP to the target <see cref="Stream"/> and reports the progress to the transfer message.
        /// </summary>
        /// <param name="bufferSize">
        ///     The maximal <see cref="int"/> value to transfer on one transaction.
        ///     <para>The FTP standard session packet is <see cref="byte"/>, but in build the Default of <see cref="DMAX"/></para>
        /// </param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task CopyToAsync(Stream destination, Int32 bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(Stream));

            if (transferMessage is null)
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));

            if (bufferSize <= 0)
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));

            if (!destination.CanWrite)
                throw ExFactory.NotSupportedWrite(nameof(destination), typeof(Stream));

            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            int read;
            Memory<byte> buffer = new byte[bufferSize];
            // A cancelled token makes ReadAsync or WriteAsync throw, and in that case UpdateState
            // below is not reached.
            while ((read = await ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer[..read], cancellationToken).ConfigureAwait(false);

                transferMessage.UpdateProgress(Position);
            }

            // Cancelled is reported here only if the token was signalled after the last read
            // returned 0 without throwing.
            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
        }

        /// <inheritdoc />
        public override void Flush() => _stream.Flush();

        /// <inheritdoc />
        public override Task FlushAsync(CancellationToken cancellationToken = default) =>
            _stream?.FlushAsync(cancellationToken);

        /// <inheritdoc />
        public override int Read(Span<byte> buffer)
        {
            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            var read = _stream.Read(buffer);
            // The position advances by the bytes actually returned, which may be fewer than the
            // buffer holds. A return of 0 leaves it unchanged.
            _pos += read;
            return read;
        }
        /// <inheritdoc />
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer is null)
                throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

            // An offset equal to buffer.Length is allowed when count is 0, which gives an empty
            // read.
            if (offset < 0 || offset > buffer.Length)
                throw ExFactory.IndexOutOfRange(nameof(offset));

            if (count < 0 || count > buffer.Length - offset)
                throw ExFactory.IndexOutOfRange(nameof(count));

            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            return Read(new Span<byte>(buffer, offset, count));
        }
        /// <inheritdoc />
        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            var read = await _stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            // This advances by the bytes actually read, the same as the synchronous Read.
            _pos += read;
            return read;
        }
        /// <inheritdoc />
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
        {
            if (buffer is null)
                throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

            if (offset < 0 || offset > buffer.Length)
                throw ExFactory.IndexOutOfRange(nameof(offset));

            if (count < 0 || count > buffer.Length - offset)
                throw ExFactory.IndexOutOfRange(nameof(count));

            if (!CanRead)
                throw ExFactory.NotSupportedRead(null, typeof(FFileStream));

            return await ReadAsync(new Memory<byte>(buffer, offset, count), cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override long Seek(long offset, SeekOrigin origin) => throw ExFactory.NotSupportedSeek(null, typeof(FFileStream));

        /// <inheritdoc />
        public override void SetLength(long value) => throw ExFactory.NotSupported($"The {typeof(FFileStream)} doesn't support {nameof(SetLength)}.");

        /// <inheritdoc />
        public override void Write(ReadOnlySpan<byte> buffer)
        {
            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            _stream.Write(buffer);
            // This advances by the whole buffer length, because the data stream's Write is
            // expected to send every byte.
            _pos += buffer.Length;
        }
        /// <inheritdoc />
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer is null)
                throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

            // The same bounds as Read apply: an offset equal to buffer.Length is allowed with a
            // count of 0.
            if (offset < 0 || offset > buffer.Length)
                throw ExFactory.IndexOutOfRange(nameof(offset));

            if (count < 0 || count > buffer.Length - offset)
                throw ExFactory.IndexOutOfRange(nameof(count));

            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            Write(new ReadOnlySpan<byte>(buffer, offset, count));
        }
        /// <inheritdoc />
        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            await _stream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
            // The position is updated only after the awaited write finishes, so a write that
            // throws leaves Position unchanged.
            _pos += buffer.Length;
        }
        /// <inheritdoc />
        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
        {
            if (buffer is null)
                throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

            if (offset < 0 || offset > buffer.Length)
                throw ExFactory.IndexOutOfRange(nameof(offset));

            if (count < 0 || count > buffer.Length - offset)
                throw ExFactory.IndexOutOfRange(nameof(count));

            if (!CanWrite)
                throw ExFactory.NotSupportedWrite(null, typeof(FFileStream));

            await WriteAsync(new ReadOnlyMemory<byte>(buffer, offset, count), cancellationToken).ConfigureAwait(false);
        }

        #endregion
    }
}
