/*
 * Provides the shared base for remote FTP file and directory objects. It holds a socket, a full
 * path and a cached listing entry whose fields back the public properties, and it answers Exists
 * from whether that cache is present. Refresh discards the cache and rebuilds it: it changes to
 * the parent directory and queries the entry through MLST, MLSD or LIST, in that order of
 * preference as the client's feature table allows. The listing helpers fetch the raw reply, pick
 * the candidate line for Name and hand it to TryParseLine, which routes LIST text to one parser
 * and MLSD/MLST fact lines to another; each parser yields a success flag and a FileSystemCache.
 * Chmod and ModifyDateTime also change to the parent directory first and then send their command
 * with the bare entry name.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using FtpCtrl.Internal;
using FtpCtrl.Sockets;
using FtpCtrl.Tools;

namespace FtpCtrl.IO;

/// <summary>
/// Base for remote entries. Instances compare by the identity of their socket and cache, not by
/// what those hold.
/// </summary>
public abstract class FFileSystemInfo : IEquatable<FFileSystemInfo>
{
    #region Private fields

    /// <summary>
    /// Fallback timestamp for entries with no cache or with a date that does not parse. It is built
    /// without a DateTimeKind, so it is Unspecified.
    /// </summary>
    private static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0);

    #endregion

    #region Protected fields

    /// <summary>
    /// Parsed entry for FullName. While it is null the entry counts as absent, and every
    /// cache-backed property returns its fallback.
    /// </summary>
    protected IFileSystemCache? CacheObj { get; set; }
    protected FtpSocket Client { get; }
    /// <summary>
    /// Listing command chosen once at construction. Refresh does not read it; it only takes part in
    /// equality.
    /// </summary>
    protected FtpCmd Mode { get; }

    #endregion

    #region Public fields

    public DateTime CreationTime => CacheObj?.Time ?? Epoch;
    /// <summary>
    /// True exactly while a cache is held. A Refresh whose lookup fails clears it, so a vanished
    /// entry reads as false afterwards.
    /// </summary>
    public virtual bool Exists => CacheObj is not null;
    public string FullName { get; protected set; }
    public string? Group => CacheObj?.Group;
    public string Name => UPath.GetName(FullName);
    public string? Owner => CacheObj?.Owner;
    public string? Permission => CacheObj?.Permission;
    /// <summary>
    /// A value of -1 means there is no cache, or the size was unknown or unparsable when the entry
    /// was read.
    /// </summary>
    public virtual long Size => CacheObj?.Size ?? -1;
    public string? SymbolicPath => CacheObj?.SymPath;
    public string? Type => CacheObj?.Type;

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves the cache empty, so Exists stays false until Refresh fills it.
    /// </summary>
    internal FFileSystemInfo(FtpSocket socket)
    {
        Client = socket ?? throw ExFactory.ArgumentNull(nameof(socket), typeof(FtpSocket));
        // LIST is chosen when advertised and is also the fallback. MLSD is chosen only when the
        // feature table has MLSD but no LIST entry.
        if (Client.Features.ContainsKey("LIST"))
        {
            Mode = FtpCmd.LIST;
        }
        else if (Client.Features.ContainsKey("MLSD"))
        {
            Mode = FtpCmd.MLSD;
        }
        else
        {
            Mode = FtpCmd.LIST;
        }
    }

    /// <summary>
    /// Adopts an already parsed entry, for example one produced by a directory listing. A cache
    /// with an empty Path is rejected before any other work is done.
    /// </summary>
    internal FFileSystemInfo(FtpSocket socket, IFileSystemCache cache)
    {
        Client = socket ?? throw ExFactory.ArgumentNull(nameof(socket), typeof(FtpSocket));
        CacheObj = cache ?? throw ExFactory.ArgumentNull(nameof(cache), typeof(IFileSystemCache));
        if (string.IsNullOrEmpty(CacheObj.Path))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(CacheObj.Path), typeof(string));
        }

        if (Client.Features.ContainsKey("LIST"))
        {
            Mode = FtpCmd.LIST;
        }
        else if (Client.Features.ContainsKey("MLSD"))
        {
            Mode = FtpCmd.MLSD;
        }
        else
        {
            Mode = FtpCmd.LIST;
        }
    }
    #endregion

    #region Abstract methods

    public abstract bool Delete();
    public abstract bool Delete(FileTransferEventHandler transferEventHandler);
    public abstract bool MoveTo(string destination);
    public abstract bool MoveTo(string destination, FileTransferEventHandler transferEventHandler);
    public abstract bool Rename(string newName);

    #endregion

    #region Public methods

    /// <summary>
    /// Accepts either a numeric mode or nine-character symbolic notation. The command targets only
    /// the leaf name, after changing to the parent directory. It returns false when the directory
    /// change fails or the reply is anything other than 200; it throws only on null or empty input.
    /// </summary>
    public bool Chmod(string chmod)
    {
        if (string.IsNullOrEmpty(chmod))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(chmod), typeof(string));
        }

        // Only a value of exactly nine characters is converted, through ToolBox.ConvertUnixChmod.
        // Any other length, such as "755", is sent unchanged.
        if (chmod.Length == 9)
        {
            chmod = ToolBox.ConvertUnixChmod(chmod);
        }

        string dirName = UPath.GetDirectory(FullName);
        if (Client.ChangeWorkingDirectory(dirName))
        {
            string param = "CHMOD " + chmod + " " + Name;
            Reply resp = Client.Send(FtpCmd.SITE, param);
            if (resp.Equals(ReplyID.R200))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the held cache object itself, or null when no lookup has succeeded.
    /// </summary>
    public IFileSystemCache? GetCache()
    {
        return CacheObj;
    }

    /// <summary>
    /// Formats the DateTime as yyyyMMddHHmmss with the invariant culture, giving the 14 characters
    /// the string overload requires. The Kind of the value is not consulted; its clock fields are
    /// written as they stand.
    /// </summary>
    public bool ModifyDateTime(DateTime datetime, string verb = "M")
    {
        return ModifyDateTime(datetime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), verb);
    }

    /// <summary>
    /// The verb "C" sets the creation time and "M" the modification time. The input is checked only
    /// for length, not for digits. The method returns false when the parent directory cannot be
    /// entered, when the server advertises neither the dedicated command nor MFF, or when the reply
    /// is not a success code.
    /// </summary>
    public bool ModifyDateTime(string datetime, string verb = "M")
    {
        if (string.IsNullOrEmpty(datetime))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(datetime), typeof(string));
        }

        if (datetime.Length != 14)
        {
            throw ExFactory.ArgumentOutOfRange(nameof(datetime), "The provided value is out of range, it must be 14 digits long.");
        }

        if (verb != "C" && verb != "M")
        {
            throw ExFactory.ArgumentOutOfRange(nameof(verb), verb, "C or M");
        }

        string dirName = UPath.GetDirectory(FullName);
        if (Client.ChangeWorkingDirectory(dirName))
        {
            if (verb == "C")
            {
                // MFCT is preferred. It takes the timestamp and the name separated by a space, and
                // only a 213 reply counts as success.
                if (Client.Features.ContainsKey("MFCT"))
                {
                    string param = datetime + " " + Name;
                    Reply resp = Client.Send(FtpCmd.MFCT, param);
                    if (resp.Equals(ReplyID.R213))
                    {
                        return true;
                    }
                }
                else if (Client.Features.ContainsKey("MFF"))
                {
                    // The MFF fallback sends a fact list, here "Create=<timestamp>; <name>", and
                    // accepts either 213 or 253.
                    string param = "Create=" + datetime + "; " + Name;
                    Reply resp = Client.Send(FtpCmd.MFF, param);
                    if (resp.Equals(ReplyID.R213, ReplyID.R253))
                    {
                        return true;
                    }
                }
            }
            else if (verb == "M")
            {
                // Mirrors the creation branch: MFMT first with 213 as success, then MFF with a
                // Modify fact accepting 213 or 253.
                if (Client.Features.ContainsKey("MFMT"))
                {
                    string param = datetime + " " + Name;
                    Reply resp = Client.Send(FtpCmd.MFMT, param);
                    if (resp.Equals(ReplyID.R213))
                    {
                        return true;
                    }
                }
                else if (Client.Features.ContainsKey("MFF"))
                {
                    string param = "Modify=" + datetime + "; " + Name;
                    Reply resp = Client.Send(FtpCmd.MFF, param);
                    if (resp.Equals(ReplyID.R213, ReplyID.R253))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the cache before querying, so any failed lookup leaves Exists false. The preference
    /// order is MLST, then MLSD, then LIST, which differs from the order used for Mode. The root
    /// path is never queried, so its cache stays null after Refresh.
    /// </summary>
    public void Refresh()
    {
        CacheObj = null;
        if (FullName != UPath.DirectorySeparator)
        {
            if (Client.Features.ContainsKey("MLST"))
            {
                CacheObj = GetInfoMLST();
            }
            else if (Client.Features.ContainsKey("MLSD"))
            {
                CacheObj = GetInfoMLSD();
            }
            else
            {
                CacheObj = GetInfoLIST();
            }
        }
    }

    public override string ToString()
    {
        return FullName;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Lists the parent directory over a data connection in binary type and keeps only lines whose
    /// regex NAME group equals Name exactly. The first such line that parses is returned. It
    /// returns null when the directory change, the type switch or the LIST command fails, or when
    /// no line qualifies.
    /// </summary>
    protected IFileSystemCache? GetInfoLIST()
    {
        List<string> list = new();
        string dirName = UPath.GetDirectory(FullName);

        if (Client.ChangeWorkingDirectory(dirName))
        {
            if (Client.SetTransferType(TType.I, -1))
            {
                using Stream stream = Client.OpenDataStream(() => Client.Send(FtpCmd.LIST), out Reply resp);
                if (resp.Equals(ReplyID.R125, ReplyID.R150))
                {
                    Client.Block(true);
                    int n;
                    // The 4096-byte array is reused for every read. buffer[..n] copies only the
                    // bytes actually received, and the loop ends when Read returns 0 at the end of
                    // the stream.
                    Span<byte> buffer = new byte[4096];
                    using MemoryStream ms = new();
                    while ((n = stream.Read(buffer)) > 0)
                    {
                        ms.Write(buffer[..n]);
                    }
                    if (ms.Length > 0)
                    {
                        // The whole payload is decoded at once, so a multi-byte character split
                        // across two reads stays intact. Splitting removes empty entries, so blank
                        // lines and a trailing CRLF add nothing.
                        list.AddRange(Client.OutputEncoding.GetString(ms.ToArray()).Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                // The closing reply is read unless the command's own reply was final (a refused
                // command gets no other), after the data stream is closed, as a server may send it
                // only then. Unless it is 226 or 250, everything received is discarded, so a
                // partial listing is never parsed.
                stream?.Dispose();
                // C1 is the reply code's first digit. A 150 gives 1, so the closing reply is read;
                // a 550 gives 5, so the read is skipped.
                if (resp.C1 < 2 && !Client.GetResponse().Equals(ReplyID.R226, ReplyID.R250))
                {
                    list.Clear();
                }
                Client.Block(false);
                for (int i = 0; i < list.Count; i++)
                {
                    Tuple<bool, IFileSystemCache?> tuple;
                    // The NAME check runs on the raw group before any directory prefix is
                    // stripped. An entry whose listing shows a path rather than the bare name
                    // therefore does not match here.
                    if (Regex.IsMatch(list[i], RegEx.Match.LIST_item)
                        && Regex.Match(list[i], RegEx.Group.LIST).Groups["NAME"].Value == Name)
                    {
                        if ((tuple = TryParseLine(dirName, list[i], FtpCmd.LIST)).Item1)
                        {
                            return tuple.Item2;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same flow as the LIST variant. Here a line qualifies when it ends with Name, and the first
    /// one that parses to an entry named Name wins.
    /// </summary>
    protected IFileSystemCache? GetInfoMLSD()
    {
        List<string> list = new();
        string dirName = UPath.GetDirectory(FullName);

        if (Client.ChangeWorkingDirectory(dirName))
        {
            if (Client.SetTransferType(TType.I, -1))
            {
                using Stream stream = Client.OpenDataStream(() => Client.Send(FtpCmd.MLSD), out Reply resp);
                // Only the preliminary replies 125 and 150 mean data will follow. On any other
                // reply nothing is read, the list stays empty and the method returns null.
                if (resp.Equals(ReplyID.R125, ReplyID.R150))
                {
                    Client.Block(true);
                    int n;
                    Span<byte> buffer = new byte[4096];
                    using MemoryStream ms = new();
                    while ((n = stream.Read(buffer)) > 0)
                    {
                        ms.Write(buffer[..n]);
                    }
                    if (ms.Length > 0)
                    {
                        list.AddRange(Client.OutputEncoding.GetString(ms.ToArray()).Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                stream?.Dispose();
                if (resp.C1 < 2 && !Client.GetResponse().Equals(ReplyID.R226, ReplyID.R250))
                {
                    list.Clear();
                }
                Client.Block(false);
                for (int i = 0; i < list.Count; i++)
                {
                    // MLSD lines end with the entry name after the facts, so a suffix test finds
                    // the candidate line without a full parse; the parsed name must then match.
                    if (list[i].Trim().EndsWith(Name, StringComparison.Ordinal))
                    {
                        Tuple<bool, IFileSystemCache?> tuple;
                        if ((tuple = TryParseLine(dirName, list[i], FtpCmd.MLSD)).Item1 && tuple.Item2!.Name == Name)
                        {
                            return tuple.Item2;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// MLST needs no data connection: the server answers on the control connection with a 250 reply
    /// whose message carries the fact line. The first line ending with Name that parses is
    /// returned, and any other reply code gives null.
    /// </summary>
    protected IFileSystemCache? GetInfoMLST()
    {
        string dirName = UPath.GetDirectory(FullName);

        if (Client.ChangeWorkingDirectory(dirName))
        {
            Reply resp = Client.Send(FtpCmd.MLST, Name);
            if (resp.Equals(ReplyID.R250))
            {
                // The 250 message usually includes the opening and closing text lines. The
                // EndsWith test below is what keeps those lines out of parsing.
                string[] list = resp.Message.Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i].Trim().EndsWith(Name, StringComparison.Ordinal))
                    {
                        Tuple<bool, IFileSystemCache?> tuple;
                        if ((tuple = TryParseLine(dirName, list[i], FtpCmd.MLST)).Item1)
                        {
                            return tuple.Item2;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Item1 is true when the line produced an entry, and Item2 then holds it. Null or empty
    /// arguments throw instead of returning false, and a mode other than LIST, MLSD or MLST yields
    /// false with null.
    /// </summary>
    protected Tuple<bool, IFileSystemCache?> TryParseLine(string directoryPath, string rawItem, FtpCmd mode)
    {
        if (string.IsNullOrEmpty(directoryPath))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(directoryPath), typeof(string));
        }

        if (string.IsNullOrEmpty(rawItem))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(rawItem), typeof(string));
        }

        if (mode == FtpCmd.LIST)
        {
            return LIST(directoryPath, rawItem);
        }
        else if (mode == FtpCmd.MLSD || mode == FtpCmd.MLST)
        {
            return MLSx(directoryPath, rawItem);
        }
        return new Tuple<bool, IFileSystemCache?>(false, null);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Maps the named groups of the LIST regex into a fixed array. Index 0 is the type letter, 1
    /// the name, 2 the link target, 4 the permissions, 5 the owner, 6 the group, 8 the size, 9
    /// "DATE TIME" and 10 the suffix character. Only index 3 and 7 go unused.
    /// </summary>
    private Tuple<bool, IFileSystemCache?> LIST(string directoryPath, string rawItem)
    {
        // This format is kept only when the date text contains a year-month-day form; otherwise
        // the next step replaces it.
        string format = "yyyy-MM-dd HH:mm";

        GroupCollection res = Regex.Match(rawItem, RegEx.Group.LIST, RegexOptions.ExplicitCapture).Groups;
        string[] itms = new string[] { 
            res["TYPE"].Value, 
            res["NAME"].Value, 
            res["SYMLINK"].Value, 
            res["INODE"].Value, 
            res["PERM"].Value, 
            res["OWNER"].Value, 
            res["GROUP"].Value, 
            res["ID"].Value, 
            res["SIZE"].Value,
            $"{res["DATE"].Value} {res["TIME"].Value}",
            res["SUBTYPE"].Value
        };

        // A size group that is missing or not numeric becomes -1, matching the no-cache value of
        // Size.
        if (!long.TryParse(itms[8], out long size))
        {
            size = -1;
        }
        if (!Regex.IsMatch(itms[9], @"[0-9]{4}\-[0-9]{2}\-[0-9]{2}", RegexOptions.IgnoreCase))
        {
            // Builds the Unix-style format from the text. A month abbreviation followed by a space
            // and two digits selects "MMM dd"; otherwise "MMM  d" handles a single-digit day
            // padded with two spaces. A colon then adds " HH:mm" for recent entries, and its
            // absence adds " yyyy".
            format = (Regex.IsMatch(itms[9], @"[a-z]{3} [0-9]{2}", RegexOptions.IgnoreCase) ? @"MMM dd" : @"MMM  d") + " " + (itms[9].Contains(':', StringComparison.Ordinal) ? @"HH:mm" : @"yyyy");
        }
        // Any date text that still fails the chosen format, including an empty one when the groups
        // did not match, falls back to Epoch rather than failing the line.
        if (!DateTime.TryParseExact(itms[9], format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime stamp))
        {
            stamp = Epoch;
        }

        // is not recognized [./..] it must be [/.] in linux and [/..] in windows
        if (!Regex.IsMatch(itms[1], @"^(\.){1,2}$"))
        {
            // Some servers list full paths. When the name starts with directoryPath that prefix is
            // cut off, so Combine below does not double it.
            itms[1] = (itms[1].StartsWith(directoryPath, StringComparison.Ordinal) ? itms[1][directoryPath.Length..] : itms[1]);
            string filePath = UPath.AdjustFile(UPath.Combine(directoryPath, itms[1]), 0);
            string dirPath = UPath.AdjustDirectory(UPath.Combine(directoryPath, itms[1]), 0);

            switch (itms[0])
            {
                case "-":
                    {
                        // The file type is the text after the last dot. "a.tar.gz" gives "gz",
                        // ".bashrc" splits into an empty part and "bashrc" and gives "bashrc", and
                        // "Makefile" has no dot and keeps "-".
                        string[] arr = itms[1].Split('.');
                        return new(true, new FileSystemCache(itms[1], filePath, null, FileType.File, arr.Length > 1 ? arr[^1] : itms[0], itms[4], itms[5], itms[6], size, stamp));
                    }
                // Block, character, pipe and socket entries are all stored as FileType.File. The
                // type letter is kept so callers can still tell them apart.
                case "b":
                    {
                        return new(true, new FileSystemCache(itms[1], filePath, null, FileType.File, itms[0], itms[4], itms[5], itms[6], size, stamp));
                    }
                case "c":
                    {
                        return new(true, new FileSystemCache(itms[1], filePath, null, FileType.File, itms[0], itms[4], itms[5], itms[6], size, stamp));
                    }
                case "d":
                    {
                        // Directories always get size -1 and the directory-adjusted path, whatever
                        // size the listing reported.
                        return new(true, new FileSystemCache(itms[1], dirPath, null, FileType.Directory, itms[0], itms[4], itms[5], itms[6], -1, stamp));
                    }
                case "l":
                    {
                        // is follow by symlink directory wiith suffix "/"
                        if (!string.IsNullOrEmpty(itms[10]) && itms[10] == "/")
                        {
                            return new(true, new FileSystemCache(itms[1], dirPath, UPath.AdjustDirectory(itms[2], 0), FileType.SymlinkDirectory, itms[0], itms[4], itms[5], itms[6], size, stamp));
                        }
                        // is follow by symlink file with suffix "*" and only in flat server mode NLST using LIST -a
                        else if (!string.IsNullOrEmpty(itms[10]) && itms[10] == "*")
                        {
                            return new(true, new FileSystemCache(itms[1], filePath, itms[2], FileType.SymlinkFile, itms[0], itms[4], itms[5], itms[6], size, stamp));
                        }
                        // Without a suffix the kind of link is unknown, so an FDirectoryInfo is
                        // created for the target and asked whether it exists on the same client. A
                        // missing target, or a check that fails, makes the entry a file link.
                        if (!string.IsNullOrEmpty(itms[2]) && new FDirectoryInfo(Client, itms[2]).Exists)
                        {
                            return new(true, new FileSystemCache(itms[1], dirPath, UPath.AdjustDirectory(itms[2], 0), FileType.SymlinkDirectory, itms[0], itms[4], itms[5], itms[6], size, stamp));
                        }
                        return new(true, new FileSystemCache(itms[1], filePath, itms[2], FileType.SymlinkFile, itms[0], itms[4], itms[5], itms[6], size, stamp));
                    }
                case "p":
                    {
                        return new(true, new FileSystemCache(itms[1], filePath, null, FileType.File, itms[0], itms[4], itms[5], itms[6], size, stamp));
                    }
                case "s":
                    {
                        return new(true, new FileSystemCache(itms[1], filePath, null, FileType.File, itms[0], itms[4], itms[5], itms[6], size, stamp));
                    }
            }
        }
        // Reached for "." and ".." and for any type letter not handled above. Callers then keep
        // scanning the remaining lines.
        return new(false, null);
    }

    /// <summary>
    /// Parses one MLSD or MLST fact line: the facts, separated by semicolons, followed by the name.
    /// A line without any semicolon gives false with null.
    /// </summary>
    private Tuple<bool, IFileSystemCache?> MLSx(string directoryPath, string rawItem)
    {
        // Removing "; " first turns the space before the name into a plain separator, so the last
        // part is the bare name. For "type=file;size=10; a.txt" the parts are "type=file",
        // "size=10" and "a.txt".
        string[] parts = rawItem.Replace("; ", ";", StringComparison.Ordinal).Split(';');
        if (parts.Length > 1)
        {
            long size = -1;
            GroupCollection mtc;
            DateTime stampC = Epoch;
            DateTime stampM = Epoch;

            // Index layout: 0 type, 1 name, 2 link target, 3 perm fact, 4 mode, 5 owner, 6 group,
            // 7 lang, 8 charset, 9 media type, 10 unique id. Only the name is known before the
            // facts are read.
            string[] itms = new string[] { string.Empty, parts[^1], string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

            // proceed all parts except the last one
            if (!Regex.IsMatch(itms[1], @"^(\.){1,2}$"))
            {
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    // Splitting on '=' keeps the fact name in kvp[0] and its value in kvp[1]. For
                    // a TYPE of OS.unix the subtype lands in kvp[2]. Fact names are trimmed and
                    // upper-cased, so their case does not matter; unknown facts are ignored.
                    string[] kvp = parts[i].Split('=');
                    switch (kvp[0].Trim().ToUpperInvariant())
                    {
                        case "CHARSET":
                            {
                                itms[8] = kvp[1];
                                break;
                            }
                        case "CREATE":
                            {
                                mtc = Regex.Match(kvp[1], RegEx.Group.MLSx_date).Groups;
                                // The date regex groups are rebuilt into a fixed "yyyy-MM-dd
                                // HH:mm:ss" text, so only that layout is parsed. A value that does
                                // not match yields empty groups, fails the parse and falls back to
                                // Epoch.
                                if (!DateTime.TryParseExact($"{mtc["YEAR"].Value}-{mtc["MONTH"].Value}-{mtc["DAY"].Value} {mtc["HOUR"].Value}:{mtc["MIN"].Value}:{mtc["SEC"].Value}", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out stampC))
                                {
                                    stampC = Epoch;
                                }
                                break;
                            }
                        case "LANG":
                            {
                                itms[7] = kvp[1];
                                break;
                            }
                        case "MEDIA-TYPE":
                            {
                                itms[9] = kvp[1];
                                break;
                            }
                        case "MODIFY":
                            {
                                mtc = Regex.Match(kvp[1], RegEx.Group.MLSx_date).Groups;
                                if (!DateTime.TryParseExact($"{mtc["YEAR"].Value}-{mtc["MONTH"].Value}-{mtc["DAY"].Value} {mtc["HOUR"].Value}:{mtc["MIN"].Value}:{mtc["SEC"].Value}", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out stampM))
                                {
                                    stampM = Epoch;
                                }
                                break;
                            }
                        case "PERM":
                            {
                                itms[3] = kvp[1];
                                break;
                            }
                        case "SIZE":
                            {
                                if (!long.TryParse(kvp[1], out size))
                                {
                                    size = -1;
                                }
                                break;
                            }
                        case "TYPE":
                            {
                                // For OS.unix the third segment names the real kind. A value like
                                // "slink:<target>" marks a link and records its target, while any
                                // other value becomes the type as written.
                                if (kvp[1].ToUpperInvariant() == "OS.UNIX")
                                {
                                    mtc = Regex.Match(kvp[2], @"^(s|h)?link\:(?<LINK>.*?)$").Groups;
                                    if (!string.IsNullOrEmpty(mtc["LINK"].Value))
                                    {
                                        itms[0] = "link";
                                        itms[2] = mtc["LINK"].Value;
                                    }
                                    else
                                    {
                                        itms[0] = kvp[2];
                                    }
                                }
                                else
                                {
                                    itms[0] = kvp[1];
                                }
                                break;
                            }
                        case "UNIQUE":
                            {
                                itms[10] = kvp[1];
                                break;
                            }
                        case "UNIX.MODE":
                            {
                                itms[4] = kvp[1];
                                break;
                            }
                        case "UNIX.GID":
                        case "UNIX.GROUP":
                        case "UNIX.GROUPNAME":
                            {
                                itms[6] = kvp[1];
                                break;
                            }
                        case "UNIX.OWNER":
                        case "UNIX.OWNERNAME":
                        case "UNIX.UID":
                        case "UNIX.USER":
                            {
                                itms[5] = kvp[1];
                                break;
                            }
                    }
                }
                // append UNIX.MODE value
                if (!string.IsNullOrEmpty(itms[3]))
                {
                    // Merges the perm and mode facts into the single permission field. A perm of
                    // "adfr" with a mode of "0644" becomes "adfr (0644)"; without a perm fact the
                    // mode is left alone.
                    itms[4] = string.IsNullOrEmpty(itms[4]) ? itms[3] : $"{itms[3]} ({itms[4]})";
                }
                itms[1] = (itms[1].StartsWith(directoryPath, StringComparison.Ordinal) ? itms[1][directoryPath.Length..] : itms[1]);
                string filePath = UPath.AdjustFile(UPath.Combine(directoryPath, itms[1]), 0);
                string dirPath = UPath.AdjustDirectory(UPath.Combine(directoryPath, itms[1]), 0);

                // The comparison is exact, so the type value must already be lower case. Any
                // unrecognized type yields false with null.
                switch (itms[0])
                {
                    case "dir":
                    case "cdir":
                    case "pdir":
                        {
                            return new(true, new FileSystemCache(itms[1], dirPath, null, FileType.Directory, "d", itms[4], itms[5], itms[6], -1, stampM));
                        }
                    case "file":
                        {
                            string[] arr = itms[1].Split('.');
                            // Takes the extension the same way as the LIST parser, with "-" when
                            // the name has no dot.
                            return new(true, new FileSystemCache(itms[1], filePath, null, FileType.File, arr.Length > 1 ? arr[^1] : "-", itms[4], itms[5], itms[6], size, stampM));
                        }
                    case "link":
                        {
                            // MLSx gives no hint of whether a link points to a directory, so the
                            // same FDirectoryInfo existence probe decides. A missing target means
                            // a file link.
                            if (!string.IsNullOrEmpty(itms[2]) && new FDirectoryInfo(Client, itms[2]).Exists)
                            {
                                return new(true, new FileSystemCache(itms[1], dirPath, UPath.AdjustDirectory(itms[2], 0), FileType.SymlinkDirectory, "l", itms[4], itms[5], itms[6], size, stampM));
                            }
                            else
                            {
                                return new(true, new FileSystemCache(itms[1], filePath, itms[2], FileType.SymlinkFile, "l", itms[4], itms[5], itms[6], size, stampM));
                            }
                        }
                }
            }
        }
        return new(false, null);
    }
    #endregion

    #region Equality members

    /// <inheritdoc/>
    public bool Equals(FFileSystemInfo? other)
    {
        if (other is null)
        {
            return false;
        }
        return ReferenceEquals(CacheObj, other.CacheObj) && ReferenceEquals(Client, other.Client)
            && FullName == other.FullName && Mode == other.Mode;
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        return Equals(obj as FFileSystemInfo);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Combines the cache, client, path and Mode hashes by repeated multiply-by-235-and-add,
        // starting from 5684 × 235.
        int hash = unchecked(5684 * 235);
        hash = (hash + CacheObj?.GetHashCode()) ?? 0;
        hash *= 235;
        hash = (hash + Client?.GetHashCode()) ?? 0;
        hash *= 235;
        hash = (hash + FullName?.GetHashCode(StringComparison.Ordinal)) ?? 0;
        return hash * 235 + Mode.GetHashCode();
    }

    public static bool operator ==(FFileSystemInfo? left, FFileSystemInfo? right)
    {
        // A null left side is equal only to a null right side. Otherwise the instance Equals
        // decides, and that Equals returns false for a null right side.
        return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(FFileSystemInfo? left, FFileSystemInfo? right)
    {
        return !(left == right);
    }
    #endregion
}
