using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FtpCtrl.Internal;
using FtpCtrl.IO;
using Socks;

namespace FtpCtrl.Sockets
{
    /// <summary>
    /// Provides a FTP-Core system.
    /// </summary>
    public sealed class FtpSocket : IDisposable
    {
        /// <summary>
        /// Contains the basic blocking object for the 'BlockSocket'-property.
        /// </summary>
        private bool _blockSocket;

        /// <summary>
        /// Contains an empty reply.
        /// </summary>
        private static readonly Reply NO_RPL = new(0, String.Empty);

        /// <summary>
        /// Contains the separators of the feature parameters.
        /// </summary>
        private static readonly string[] SPLIT_FEAT = new string[] { ";" };

        /// <summary>
        /// Determines if the object has been disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Contains the state of the keep alive option.
        /// </summary>
        private bool _keepAlive;

        /// <summary>
        /// Contains the backing field for the 'ClientName'-property.
        /// </summary>
        private string _clientName;

        /// <summary>
        /// Contains the backing field for the 'ClientVersion'-property.
        /// </summary>
        private string _clientVersion;

        /// <summary>
        /// Contains the current data connection protection level.
        /// </summary>
        private SProt _sProt;

        /// <summary>
        /// Contains the transfer mode.
        /// </summary>
        private TMode _tMode;

        /// <summary>
        /// Contains the transfer structure.
        /// </summary>
        private TStru _tStru;

        /// <summary>
        /// Contains the transfer type.
        /// </summary>
        private TType _tType;

        /// <summary>
        /// Contains the used SSL/TLS mode.
        /// </summary>
        private SslMode _sslMode;

        /// <summary>
        /// Contains the task that is used to send the 'NOOP'-command into the server.
        /// </summary>
        private Task _nop;

        /// <summary>
        /// Contains the task that is used to read the server answers asynchronously.
        /// </summary>
        private Task _reader;

        /// <summary>
        /// Contains the control-socket of the current session.
        /// </summary>
        private Socket _soc;

        /// <summary>
        /// Contains the control-stream of the current session.
        /// </summary>
        private Stream _ctrl;

        /// <summary>
        /// Contains the SOCKS4 or SOCKS5 proxy.
        /// </summary>
        private ISocks _proxy;

        /// <summary>
        /// Contains the IP address of the server host.
        /// </summary>
        private IPAddress _hostIP;

        /// <summary>
        /// Contains the IP address that should be used by the server in active mode.
        /// </summary>
        private IPAddress _activeIP;

        /// <summary>
        /// Contains the credentials that should be used to sigin on the server.
        /// </summary>
        private FtpCredentials _credentials;



        /// <summary>
        /// Contains a random.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// Contains the server answers.
        /// </summary>
        private readonly List<Reply> _replies = new List<Reply>();

        /// <summary>
        /// Contains the syncing object for the block-attempts.
        /// </summary>
        private readonly object syncBlocking = new object();

        /// <summary>
        /// Contains the syncing object for the 'CreateSocket'-method.
        /// </summary>
        private readonly object syncCreation = new object();

        /// <summary>
        /// Contains the syncing object for the 'OpenStream'-method.
        /// </summary>
        private readonly object syncOpening = new object();

        /// <summary>
        /// Contains the syncing object for the response accessing.
        /// </summary>
        private readonly object syncResponse = new object();

        /// <summary>
        /// Contains the syncing object for all commands.
        /// </summary>
        private readonly object syncSend = new object();



        /// <summary>
        /// Occurs when a log-message has been created.
        /// </summary>
        private event LogEventHandler _logs;



        /// <summary>
        /// Occurs when the client connects to the server.
        /// </summary>
        private event ClientConnectedEventHandler _connected;

        /// <summary>
        /// Occurs when the client has been disconnected from the server.
        /// </summary>
        private event ClientDisconnectedEventHandler _disconnected;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="clientID">A unique typeless ID for managing multiple instances.</param>
        public FtpSocket(string clientID) : this(clientID, default)
        {
        }
        /// <summary>
        /// Initializes this instance with the specified server host.
        /// </summary>
        /// <param name="clientID">A unique typeless ID for managing multiple instances.</param>
        /// <param name="host">The FTP server host to work with.</param>
        public FtpSocket(string clientID, string host) : this(clientID, host, new FtpCredentials())
        {
        }


        /// <summary>
        /// Contains the backing field for the 'ActiveClientPortEnd'-property.
        /// </summary>
        private int _activePortEnd = 6550;

        /// <summary>
        /// Contains the backing field for the 'ActiveClientPortStart'-property.
        /// </summary>
        private int _activePortStart = 1050;

        /// <summary>
        /// Contains the pbsz state;
        /// when -1 it's not transfered yet.
        /// </summary>
        private int _pbsz = -1;

        /// <summary>
        /// Contains the backing field for the 'Port'-property.
        /// </summary>
        private int _port = 21;

        /// <summary>
        /// Contains the backing field for the 'ReadTimeout'-property.
        /// </summary>
        private int _rTimeout = 45000;

        /// <summary>
        /// Contains the backing field for the 'WriteTimeout'-property.
        /// </summary>
        private int _wTimeout = 45000;

        /// <summary>
        /// Determines if the current session has been ended.
        /// </summary>
        private bool _exit = true;

        /// <summary>
        /// Determines if the dataconnection is in 'PassiveMode' or not.
        /// </summary>
        private bool _passiveMode = true;

        /// <summary>
        /// Contains the backing field for the 'Host'-property.
        /// </summary>
        private string _host = string.Empty;

        /// <summary>
        /// Contains the date and time of the last 'NOP'-command.
        /// </summary>
        private DateTime _nopTime = DateTime.Now;

        /// <summary>
        /// Contains the waiting time for blocking connection channels.
        /// Here: control channel
        /// </summary>
        private ManualResetEvent _wait = new ManualResetEvent(false);

        /// <summary>
        /// Contains the encoding that is used when we are sending commands.
        /// </summary>
        public Encoding InputEncoding { get; set; } = Encoding.ASCII;

        /// <summary>
        /// Contains the encoding that is used when we are receiving a response.
        /// </summary>
        public Encoding OutputEncoding { get; set; } = Encoding.ASCII;

        /// <summary>
        /// Contains the working directory after a successful signin.
        /// </summary>
        public string WorkingDirectory { get; private set; } = "/";

        /// <summary>
        /// Contains the available features of the FTP server.
        /// </summary>
        public Dictionary<string, string[]> Features { get; private set; } = new Dictionary<string, string[]>();

        /// <summary>
        /// Contains the system type of the current FTP server.
        /// </summary>
        public string SystemType { get; private set; } = string.Empty;

        /// <summary>
        /// Initializes this instance with the specified server host and handling credentials.
        /// </summary>
        /// <param name="clientID">A unique typeless ID for managing multiple instances.</param>
        /// <param name="host">The FTP server host to work with.</param>
        /// <param name="credentials">Contains the handling credentials for an FTP login.</param>
        public FtpSocket(string clientID, string host, FtpCredentials credentials)
        {
            // ---
            ID = clientID;

            // ---
            _credentials = credentials;

            // ---
            if (!string.IsNullOrEmpty(host))
            {
                _host = Regex.Replace(host, RegEx.Replace.HOST_s, RegEx.Replace.HOST_r, RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// Ends this instance.
        /// </summary>
        public void Dispose()
        {
            // ---
            if (!_disposed)
            {
                // ---
                Disconnect();

                // ---
                if (_proxy is not null)
                {
                    _proxy.Dispose();
                    _proxy = null;
                }
                if (_ctrl is not null)
                {
                    _ctrl.Dispose();
                    _ctrl = null;
                }
                if (_soc is not null)
                {
                    _soc.Dispose();
                    _soc = null;
                }
                _logs = null;
                _connected = null;
                _disconnected = null;
                if (_wait is not null)
                {
                    _wait.Dispose();
                    _wait = null;
                }

                // ---
                _disposed = true;
            }

            // ---
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the available commands of this client, formatted as a string.
        /// </summary>
        public static string FeaturesClient
        {
            get
            {
                // ---
                int i, k = 0, n = 5;
                var s = "Commands:\n-------------\n";
                var arr = new string[]
                {
                    "ABOR",
                    "ACCT",
                    "ALLO",
                    "AUTH",
                    "AUTH+",
                    "AVBL",
                    "CLNT",
                    "CSID",
                    "CWD",
                    "DSIZ",
                    "EPRT",
                    "EPSV",
                    "FEAT",
                    "HASH",
                    "HELP",
                    "LANG",
                    "LIST",
                    "LPRT",
                    "LPSV",
                    "MDTM",
                    "MFCT",
                    "MFF",
                    "MFMT",
                    "MLSD",
                    "MLST",
                    "NLST",
                    "NOP",
                    "NOOP",
                    "OPTS",
                    "PASS",
                    "PASV",
                    "PBSZ",
                    "PBSZ+",
                    "PORT",
                    "PROT",
                    "PROT+",
                    "PWD",
                    "QUIT",
                    "REST",
                    "REST+",
                    "RETR",
                    "RMD",
                    "RMDA",
                    "SITE",
                    "SIZE",
                    "SPDT",
                    "SPSV",
                    "STOR",
                    "SYST",
                    "TYPE",
                    "USER",
                    "UTF8"
                };

                // ---
                for (i = 0; i < arr.Length; i++)
                {
                    // ---
                    s += arr[i] + (k == n ? "\n" : "\t");

                    // ---
                    k = k == n ? 0 : k + 1;
                }

                // ---
                s += "\n\nProtocols:\n-----------\nFTP\tFTPS\tFTP-ES\tFTP-SSL";
                s += "\n\n© by Brasafen Melvezo";

                // ---
                return s;
            }
        }

        /// <summary>
        /// Gets/sets the IP address that should be used by the server to access the
        /// client in active mode.
        /// Only has an effect when the client is not connected.
        /// Use this property only when <see cref="PassiveMode"/> is 'False'.
        /// </summary>
        public IPAddress ActiveClientIP
        {
            get { return _activeIP; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _activeIP = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the start port to use when communicating with an active server.
        /// Must include a port between 1 and 65535.
        /// Only has an effect when the client is not connected.
        /// Use this property only when <see cref="PassiveMode"/> is 'False'.
        /// </summary>
        public int ActiveClientPortStart
        {
            get { return _activePortStart; }
            set
            {
                // ---
                if (value is < 1 or > 65536)
                {
                    throw ExFactory.ArgumentOutOfRange("Port", value, "1 - 65536");
                }

                // ---
                if (!IsConnected)
                {
                    _activePortStart = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the end of the port-range to use when communicating with an active server.
        /// Must include a port between 1 and 65535.
        /// Only has an effect when the client is not connected.
        /// Use this property only when <see cref="PassiveMode"/> is 'False'.
        /// </summary>
        public int ActiveClientPortEnd
        {
            get { return _activePortEnd; }
            set
            {
                // ---
                if (value is < 1 or > 65536)
                {
                    throw ExFactory.ArgumentOutOfRange("Port", value, "1 - 65536");
                }

                // ---
                if (!IsConnected)
                {
                    _activePortEnd = value;
                }
            }
        }
        /// <summary>
        /// Gets a value that indicates if the control connection has been blocked.
        /// </summary>
        public bool BlockSocket
        {
            get
            {
                lock (syncBlocking)
                {
                    return _blockSocket;
                }
            }
        }
        /// <summary>
        /// Gets/sets an object that checks the validation of the remote SSL/TLS certificate.
        /// </summary>
        public RemoteCertificateValidationCallback CertificateValidationCallback { get; set; }
        /// <summary>
        /// Gets the unique client ID.
        /// </summary>
        public string ID { get; }
        /// <summary>
        /// Gets/sets the name of the client.
        /// When not set the DLL name is taken.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public string ClientName
        {
            get { return _clientName ?? (_clientName = "FtpCtrl.dll"); }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _clientName = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the version of the client.
        /// When not set the assembly version is taken.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public string ClientVersion
        {
            get { return _clientVersion ?? (_clientVersion = $"{Assembly.GetExecutingAssembly().GetName().Version}"); }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _clientVersion = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the credentials that should be used to signin on the server.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public FtpCredentials Credentials
        {
            get { return _credentials; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _credentials = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the host name of the server.
        /// May be something like 'ftp://192.168.1.1/', 'ftp.example.com/' or 'example.com'.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public string Host
        {
            get { return _host; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    // Uses the same normalization as the constructor, so a URL-like value keeps
                    // only its host part.
                    _host = Regex.Replace(value, RegEx.Replace.HOST_s, RegEx.Replace.HOST_r, RegexOptions.IgnoreCase);
                }
            }
        }
        /// <summary>
        /// Gets/sets the state of the option 'Keep alive'.
        /// Works only for client-side.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public bool KeepAlive
        {
            get { return _keepAlive; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _keepAlive = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets if to work with active or passive data connections.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public bool PassiveMode
        {
            get { return _passiveMode; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _passiveMode = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets a 'SocksClient' that is used to connect to an FTP server via SOCKS.
        /// Supported versions are 4 or 5.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public ISocks Proxy
        {
            get { return _proxy; }
            set
            {
                // ---
                if (!IsConnected && _proxy is not null)
                {
                    _proxy.Log -= SocksLog;
                }
                // The new proxy's log is hooked even while connected, though the old proxy is
                // unhooked only when not connected.
                if ((_proxy = value) is not null)
                {
                    _proxy.Log += SocksLog;
                }
            }
        }
        /// <summary>
        /// Gets/sets the port to use when communicating with the server.
        /// Must include a port between 1 and 65535.
        /// Only has an effect when the client is not connected and not using an implicit SSL/TLS connection.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set
            {
                // ---
                if (value is < 1 or > 65536)
                {
                    throw ExFactory.ArgumentOutOfRange("Port", value, "1 - 65536");
                }

                // ---
                if (!IsConnected && SslMode != SslMode.Implicit)
                {
                    _port = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the read timeout in milliseconds.
        /// Only has an effect when the client is not connected.
        /// If the data transfer is really slow on your connections, maybe try to raise this value.
        /// </summary>
        public int ReadTimeout
        {
            get { return _rTimeout; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _rTimeout = value;
                }
            }
        }
        /// <summary>
        /// Gets/sets the transfer layer security mode.
        /// Works for explicit and implicit SSL/TLS connections.
        /// Only has an effect when the client is not connected.
        /// </summary>
        public SslMode SslMode
        {
            get { return _sslMode; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    // Choosing implicit SSL sets the port to 990 and overwrites any port set
                    // before.
                    if ((_sslMode = value) == SslMode.Implicit)
                    {
                        _port = 990;
                    }
                }
            }
        }
        /// <summary>
        /// Gets/sets the write timeout in milliseconds.
        /// Only has an effect when the client is not connected.
        /// If the data transfer is really slow on your connections, maybe try to raise this value.
        /// </summary>
        public int WriteTimeout
        {
            get { return _wTimeout; }
            set
            {
                // ---
                if (!IsConnected)
                {
                    _wTimeout = value;
                }
            }
        }
        /// <summary>
        /// Gets a value that indicates if the client can communicate with the server.
        /// </summary>
        public bool IsConnected => _soc?.Connected ?? false;
        /// <summary>
        /// Gets the current language of the server.
        /// If there was no response, the query wasn't value or the server simply doesn't provides
        /// information in this way, the property is 'Null'.
        /// </summary>
        public string Language { get; private set; }
        /// <summary>
        /// Gets the current system type of the server.
        /// If there was no response, the query wasn't value or the server simply doesn't provides
        /// information in this way, the property is 'Null'.
        /// </summary>
        public string System { get; private set; }
        /// <summary>
        /// Attempts to connect to the server.
        /// </summary>
        public bool Connect()
        {
            // ---
            if (!IsConnected && !string.IsNullOrEmpty(Host))
            {
                // The address of an earlier connection is dropped, as Host may have changed since.
                _hostIP = null;
                _soc = CreateSocket(null, Port);

                // ---
                if (IsConnected)
                {
                    // ---
                    _wait.Reset();
                    _exit = false;
                    // The control socket blocks reads with no limit, because the reader task waits
                    // for server output at any time; reply timeouts are enforced by GetResponse
                    // instead.
                    _soc.ReceiveTimeout = -1;
                    _ctrl = new NetworkStream(_soc);
                    // The resolved server address is kept so later data sockets reuse it without a
                    // second DNS lookup and so active-mode peers can be checked against it.
                    _hostIP = ((IPEndPoint)_soc.RemoteEndPoint).Address;

                    // ---
                    RaiseLogHandler("Connection to {host} established!", LogType.SYSTEM);

                    // ---
                    if (InitSession())
                    {
                        // ---
                        if (KeepAlive)
                        {
                            StartNOOP();
                        }

                        // ---
                        var rpl = Send(FtpCmd.PWD);
                        if (rpl.Equals(ReplyID.R257))
                        {
                            // A 257 reply holds the path between double quotes, as in 257 "/home"
                            // is current directory, so element 1 after splitting on '"' is the
                            // path.
                            WorkingDirectory = rpl.Message.Split('"')[1];
                        }

                        // ---
                        _connected?.Invoke(null, new ClientConnectedEventArgs(ID));

                        // ---
                        return true;
                    }
                }
                else
                {
                    RaiseLogHandler("Can't establish connection to {host}!", LogType.ERROR);
                }

                // ----
                ResetInit();
                return false;
            }

            // ---
            RaiseLogHandler("Connection to {host} already established!", LogType.SYSTEM);
            return false;
        }

        /// <summary>
        /// Attempts to load the features of the current server.
        /// </summary>
        private void GetFeatures()
        {
            // ---
            var rpl = Send(FtpCmd.FEAT);
            if (rpl.Equals(ReplyID.R211) && !string.IsNullOrEmpty(rpl.Message))
            {
                // ---
                string feature;
                string[] parameters, arr;
                var lines = rpl.Message.Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries);

                // ---
                Features.Clear();

                // ---
                for (var i = 1; i < lines.Length - 1; i++)
                {
                    // ---
                    arr = lines[i].Trim().Split(' ');

                    // ---
                    if (arr.Length > 0 && !string.IsNullOrEmpty(arr[0]))
                    {
                        // ---
                        feature = arr[0].ToUpperInvariant();

                        // ---
                        if (arr.Length > 1)
                        {
                            // ---
                            parameters = arr[1].Split(SPLIT_FEAT, StringSplitOptions.RemoveEmptyEntries);

                            // ---
                            if (Features.ContainsKey(feature))
                            {
                                // ---
                                arr = new string[Features[feature].Length + parameters.Length];

                                // ---
                                Features[feature].CopyTo(arr, 0);
                                parameters.CopyTo(arr, Features[feature].Length);
                                Features[feature] = arr;
                            }
                            else
                            {
                                Features.Add(feature, parameters);
                            }
                        }
                        else
                        {
                            // A parameterless feature is added with no duplicate check, so a
                            // repeated parameterless line throws ArgumentException here.
                            Features.Add(feature, Array.Empty<string>());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Initializes an implicit encrypted SSL/TLS connection.
        /// </summary>
        private bool InitImplicitTLS()
        {
            // ---
            var ss = CreateSslStream(_ctrl, Port, CertificateValidationCallback ??= CertificateValidationStrict);
            if (ss is not null)
            {
                // ---
                _ctrl = ss;

                // ---
                if (GetResponse().Equals(ReplyID.R220))
                {
                    // ---
                    StartReader();
                    GetFeatures();
                    SetTLSParams();
                    return true;
                }
            }

            // ---
            _ctrl = null;
            return false;
        }
        /// <summary>
        /// Initializes an explicit encrypted SSL/TLS connection.
        /// </summary>
        private bool InitTLS()
        {
            // ---
            if (GetResponse().Equals(ReplyID.R220))
            {
                // ---
                GetFeatures();

                // ---
                var rpl = NO_RPL;

                // ---
                if (Features.ContainsKey("AUTH"))
                {
                    if (Features["AUTH"].Contains("TLS", StringComparer.OrdinalIgnoreCase))
                    {
                        rpl = Send(FtpCmd.AUTH, "TLS");
                    }
                    else if (Features["AUTH"].Contains("SSL", StringComparer.OrdinalIgnoreCase))
                    {
                        rpl = Send(FtpCmd.AUTH, "SSL");
                    }
                    else
                    {
                        RaiseLogHandler("The server doesn't support TLS or SSL!", LogType.ERROR);
                        return false;
                    }
                }
                // Only a 234 reply means the server is ready for the handshake; any other answer
                // ends the session setup.
                if (rpl.Equals(ReplyID.R234))
                {
                    // ---
                    var ss = CreateSslStream(_ctrl, Port, CertificateValidationCallback ??= CertificateValidationStrict);
                    if (ss is not null)
                    {
                        // ---
                        _ctrl = ss;

                        // ---
                        StartReader();
                        SetTLSParams();
                        return true;
                    }

                    // ---
                    _ctrl = null;
                }
            }

            // ---
            return false;
        }
        /// <summary>
        /// Initializes a new session with the server.
        /// </summary>
        private bool InitSession()
        {
            // ---
            if (SslMode == SslMode.Explicit)
            {
                // ---
                if (!InitTLS())
                {
                    return false;
                }
            }
            else if (SslMode == SslMode.Implicit)
            {
                // ---
                if (!InitImplicitTLS())
                {
                    return false;
                }
            }
            else if (GetResponse().Equals(ReplyID.R220))
            {
                // ---
                StartReader();
                GetFeatures();
            }
            else
            {
                return false;
            }

            // ---
            var rpl = Send(FtpCmd.USER, _credentials.Username);
            // A 3xx reply to USER means more input is needed: 331 asks for the password and 332
            // for an account.
            if (rpl.C1 == 3)
            {
                // ---
                if (rpl.Equals(ReplyID.R331))
                {
                    rpl = Send(FtpCmd.PASS, _credentials.Password);
                }

                // ---
                if (rpl.Equals(ReplyID.R336))
                {
                    // A 336 reply to PASS is treated as a failed login.
                    return false;
                }

                // ---
                if (rpl.Equals(ReplyID.R332))
                {
                    rpl = Send(FtpCmd.ACCT, _credentials.Account);
                }
            }

            // ---
            if (rpl.Equals(ReplyID.R202, ReplyID.R230, ReplyID.R232))
            {
                // ---
                if (SslMode != SslMode.None && !SetTLSParams())
                {
                    return false;
                }

                // ---
                PrepareSession();
                return true;
            }

            // ---
            return false;
        }
        /// <summary>
        /// Prepares the current session.
        /// </summary>
        private void PrepareSession()
        {
            // ---
            var rpl = Send(FtpCmd.SYST);
            if (rpl.Equals(ReplyID.R215))
            {
                // ---
                var arr = rpl.Message.Split(' ');
                if (arr.Length > 1)
                {
                    // ---
                    System = arr[1];
                    if (arr.Length > 3 && arr[2].ToUpperInvariant().StartsWith("TYPE", StringComparison.Ordinal))
                    {
                        SystemType = arr[3].Trim();
                    }
                }
            }

            // ---
            if (Features.ContainsKey("CSID"))
            {
                Send(FtpCmd.CSID, $"Name={ClientName}; Version={ClientVersion};");
            }
            else if (Features.ContainsKey("CLNT"))
            {
                Send(FtpCmd.CLNT, ClientName + ".v." + ClientVersion);
            }

            // ---
            if (Features.ContainsKey("LANG"))
            {
                foreach (var lang in Features["LANG"])
                {
                    // In the LANG list the active language is marked with a trailing '*', so "EN*"
                    // gives Language "EN".
                    if (lang.EndsWith("*", StringComparison.Ordinal))
                    {
                        Language = lang[0..^1];
                        break;
                    }
                }
            }

            // ---
            if (SystemType == "L8")
            {
                InputEncoding = OutputEncoding = Helper.UTF8;
            }

            // ---
            if (Features.ContainsKey("UTF8"))
            {
                if (SetOption("UTF8", "ON").C1 == 2)
                {
                    InputEncoding = OutputEncoding = Helper.UTF8;
                }
            }
        }
        /// <summary>
        /// Sets the parameters for SSL/TLS connections.
        /// </summary>
        private bool SetTLSParams()
        {
            // ---
            if (_pbsz == 0 && _sProt == SProt.P)
            {
                return true;
            }

            // ---
            if (Send(FtpCmd.PBSZ, "0").Equals(ReplyID.R200))
            {
                // ---
                _pbsz = 0;
                return SetProtectionLvl(SProt.P);
            }

            // ---
            return false;
        }

        /// <summary>
        /// Attempts to cancel the last transfer.
        /// </summary>
        public bool Cancel()
        {
            // ---
            if (Features.ContainsKey("ABOR"))
            {
                // ABOR is answered with 426 when a transfer was cut off or with 226 when none was
                // running; both count as success.
                return Send(FtpCmd.ABOR).Equals(ReplyID.R426, ReplyID.R226);
            }

            // ---
            return false;
        }
        /// <summary>
        /// Ends the connection to the server.
        /// </summary>
        public void Disconnect()
        {
            // _exit is false only while a session runs, so QUIT is never sent on a closed or
            // already reset connection.
            if (!_exit)
            {
                // ---
                Send(FtpCmd.QUIT);

                // ---
                ResetInit();
            }
        }
        /// <summary>
        /// Resets this instance.
        /// </summary>
        private void ResetInit()
        {
            // ---
            _wait.Set();
            _exit = true;

            // ---
            Block(false);

            // ---
            if (_ctrl is not null)
            {
                _ctrl.Dispose();
                _ctrl = null;
            }
            if (_soc is not null)
            {
                _soc.Dispose();
                _soc = null;
            }
            // The reader task is not awaited; it ends by itself because _exit is set and its
            // stream is disposed.
            _reader = null;
            lock (_replies) { _replies.Clear(); }

            // ---
            _pbsz = -1;
            _sProt = SProt.C;
            _tMode = TMode.S;
            _tStru = TStru.F;
            _tType = TType.A;

            // ---
            InputEncoding = OutputEncoding = Encoding.ASCII;

            // ---
            RaiseLogHandler("Connection to {host} has been closed!", LogType.SYSTEM);
            _disconnected?.Invoke(null, new ClientDisconnectedEventArgs(ID));
        }

        /// <summary>
        /// Blocks the control connection or not.
        /// </summary>
        /// <param name="block">Determines if to block the control connection or not.</param>
        public void Block(bool block)
        {
            lock (syncBlocking)
            {
                _blockSocket = block;
            }
        }
        /// <summary>
        /// Attempts to clear the control channel from encryption.
        /// Only works for explicit connections that are encrypted!
        /// </summary>
        public bool ClearControlChannel()
        {
            // ---
            if (IsConnected && !BlockSocket && SslMode == SslMode.Explicit)
            {
                // ---
                Block(true);

                // ---
                if (Send(FtpCmd.CCC).Equals(ReplyID.R200))
                {
                    // ---
                    _exit = true;
                    // The TLS closure (close_notify both ways) ends the reader's pending read.
                    (_ctrl as SslStream)?.ShutdownAsync().GetAwaiter().GetResult();
                    _reader?.Wait();
                    _nop?.Wait();

                    // ---
                    _ctrl.Dispose();
                    // The TLS layer is dropped and the same socket goes on as plain text, as CCC
                    // requires.
                    _ctrl = new NetworkStream(_soc);

                    // ---
                    _exit = false;
                    StartReader();
                    if (KeepAlive)
                    {
                        StartNOOP();
                    }

                    // ---
                    Block(false);
                    return true;
                }

                // ---
                Block(false);
            }

            // ---
            return false;
        }
        /// <summary>
        /// Duplicates this instance.
        /// </summary>
        public FtpSocket Duplicate()
        {
            // ---
            if (!string.IsNullOrEmpty(Host))
            {
                // ---
                var cln = new FtpSocket(ID, Host, Credentials)
                {
                    ActiveClientIP = ActiveClientIP,
                    ActiveClientPortStart = ActiveClientPortStart,
                    ActiveClientPortEnd = ActiveClientPortEnd,
                    CertificateValidationCallback = CertificateValidationCallback,
                    ClientName = ClientName,
                    ClientVersion = ClientVersion,
                    KeepAlive = KeepAlive
                };
                // The proxy is duplicated instead of shared, since each instance disposes its own
                // proxy.
                cln.Proxy = Proxy?.Duplicate();
                cln.PassiveMode = PassiveMode;
                // Port is set before SslMode, because setting Implicit overwrites the port with
                // 990 and blocks later port changes.
                cln.Port = Port;
                cln.SslMode = SslMode;
                cln.ReadTimeout = ReadTimeout;
                cln.WriteTimeout = WriteTimeout;
                cln.Log += _logs;

                // ---
                return cln;
            }

            // ---
            return null;
        }
        /// <summary>
        /// Gets the response of the server, if there is any.
        /// </summary>
        /// <returns>The server answer.</returns>
        public Reply GetResponse()
        {
            // ---
            var rpl = NO_RPL;

            // ---
            if (IsConnected)
            {
                // ---
                if (_reader is null)
                {
                    // Without the reader task, GetResponse reads one reply synchronously into
                    // _replies before taking it out, so both paths use the same queue.
                    ValidateReply(ReadReply(_ctrl));
                }

                // ---
                lock (syncResponse)
                {
                    // ---
                    if (_replies.Count > 0 || (_replies.Count == 0 && _wait.WaitOne(ReadTimeout)))
                    {
                        // ---
                        lock (_replies)
                        {
                            if (_replies.Count > 0)
                            {
                                // ---
                                rpl = _replies[0];
                                _replies.RemoveAt(0);

                                // ---
                                if (_replies.Count == 0)
                                {
                                    // The event is reset only when the queue drains, so replies
                                    // still queued from earlier stay available to the next call
                                    // without waiting.
                                    _wait.Reset();
                                }
                            }
                        }
                    }

                    // ---
                    if (rpl != NO_RPL)
                    {
                        // ---
                        var lines = rpl.Message.Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries);
                        // Splitting with RemoveEmptyEntries can leave no lines when the message
                        // holds only line breaks; such a reply falls through to the error log and
                        // is still returned.
                        if (lines.Length > 0)
                        {
                            // ---
                            for (var i = 0; i < lines.Length; i++)
                            {
                                RaiseLogHandler(lines[i], LogType.ANSWER);
                            }

                            // ---
                            return rpl;
                        }

                        // ---
                        RaiseLogHandler($"Can't parse the server response... ({string.Join('-', lines)})", LogType.ERROR);
                    }
                }
            }

            // ---
            return rpl;
        }

        /// <summary>
        /// Attempts to change the current work directory.
        /// </summary>
        /// <param name="workDirectory">The work directory to change to.</param>
        public bool ChangeWorkingDirectory(string workDirectory)
        {
            // ---
            if (string.IsNullOrEmpty(workDirectory))
            {
                return false;
            }
            if (WorkingDirectory == workDirectory)
            {
                return true;
            }

            // ---
            if (IsConnected && !BlockSocket)
            {
                // ---
                if (Send(FtpCmd.CWD, workDirectory).Equals(ReplyID.R250))
                {
                    var pwd = Send(FtpCmd.PWD);
                    if (pwd.Equals(ReplyID.R257))
                    {
                        // ---
                        var arr = pwd.Message.Split('"');
                        // A well-formed reply splits into exactly three parts around one quoted
                        // path; other shapes count as a failed change.
                        if (arr.Length == 3)
                        {
                            // ---
                            arr[1] = UPath.AdjustDirectory(arr[1]);
                            // The change counts only when the reported path, after adjusting,
                            // equals the requested one; otherwise WorkingDirectory keeps its old
                            // value.
                            if (arr[1] == workDirectory)
                            {
                                // ---
                                WorkingDirectory = arr[1];
                                return true;
                            }
                        }
                    }
                }
            }

            // ---
            return false;
        }

        /// <summary>
        /// Opens an enumerable data stream.
        /// The assigned command will be executed automatically.
        /// Don't execute any further commands until this stream has been closed!
        /// </summary>
        /// <param name="cmdAction">Contains the assigned command that will be executed automatically.</param>
        /// <param name="cmdResult">Contains the server answer of the assigned command.</param>
        public Stream OpenDataStream(Func<Reply> cmdAction, out Reply cmdResult)
        {
            // ---
            if (cmdAction is null)
            {
                // The command runs only after the data channel is set up, so it must be given as a
                // callback and not sent in advance.
                throw ExFactory.ArgumentNull(nameof(cmdAction), typeof(Func<Reply>));
            }

            // ---
            lock (syncOpening)
            {
                // ---
                if (PassiveMode)
                {
                    return OpenPassiveStream(cmdAction, out cmdResult);
                }

                // ---
                if (Proxy is null)
                {
                    return OpenActiveStream(cmdAction, out cmdResult);
                }

                // ---
                return OpenActiveProxyStream(cmdAction, out cmdResult);
            }
        }
        /// <summary>
        /// Sends the specified FTP command.
        /// </summary>
        /// <param name="cmd">Contains the FTP command.</param>
        [SuppressMessage("Globalization", "CA1308:Normalize strings to uppercase", Justification = "Required by FTP command!")]
        public Reply Send(FtpCmd cmd)
        {
            // ---
            var cmdstr = $"{cmd}";
            // An enum name ending in 'p' is sent with a trailing '+', so a member like AUTHp goes
            // out as "AUTH+" and matches the names listed in FeaturesClient.
            if (cmdstr.EndsWith("p", StringComparison.Ordinal))
            {
                cmdstr = cmdstr[0..^1] + "+";
            }

            // ---
            return Send(InputEncoding.GetBytes(cmdstr + "\r\n"));
        }
        /// <summary>
        /// Sends the specified FTP command.
        /// </summary>
        /// <param name="cmd">Contains the FTP command.</param>
        /// <param name="args">Contains the arguments.</param>
        [SuppressMessage("Globalization", "CA1308:Normalize strings to uppercase", Justification = "Required by FTP command!")]
        public Reply Send(FtpCmd cmd, string args)
        {
            // ---
            var cmdstr = $"{cmd}";
            if (cmdstr.EndsWith("p", StringComparison.Ordinal))
            {
                cmdstr = cmdstr[0..^1] + "+";
            }

            // ---
            return Send(InputEncoding.GetBytes(cmdstr + " " + args + "\r\n").AsSpan());
        }
        /// <summary>
        /// Sends the specified buffer.
        /// </summary>
        /// <param name="buffer">Contains the buffer.</param>
        public Reply Send(ReadOnlySpan<byte> buffer)
        {
            // ---
            if (buffer.Length == 0)
            {
                // An empty buffer would send nothing and then wait for a reply that never comes,
                // so it is refused.
                throw ExFactory.ArgumentNull(nameof(buffer), typeof(ReadOnlySpan<byte>));
            }

            // ---
            var rpl = NO_RPL;
            // The block state from before the call is kept so that a call made while the socket is
            // already blocked, as in ClearControlChannel, leaves it blocked afterwards.
            var lck = BlockSocket;

            // ---
            if (!IsConnected)
            {
                RaiseLogHandler("You have been disconnected from {host}! Try to reconnect...", LogType.ERROR);
                return rpl;
            }

            // ---
            Block(true);

            // ---
            lock (syncSend)
            {
                // ---
                _nopTime = DateTime.Now.AddSeconds(30);
                try
                {
                    _ctrl.Write(buffer);
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException)
                {
                    // A write failure tears down the session and returns NO_RPL instead of
                    // throwing.
                    ResetInit();
                    return NO_RPL;
                }

                // The password is masked before logging, so "PASS secret" shows as "PASS
                // ********".
                RaiseLogHandler(Regex.Replace(InputEncoding.GetString(buffer), "^PASS .*$", "PASS ********"), LogType.SEND);

                // ---
                rpl = GetResponse();

                // ---
                if (!lck)
                {
                    Block(false);
                }
            }

            // ---
            return rpl;
        }
        /// <summary>
        /// Sets an option on the current server using dynamic values.
        /// </summary>
        /// <param name="opts">Contains the command option values.</param>
        public Reply SetOption(params object[] opts)
        {
            // ---
            if (opts is null || opts.Length == 0)
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(opts), typeof(object[]));
            }

            // ---
            if (!IsConnected || BlockSocket)
            {
                return NO_RPL;
            }

            // ---
            return Send(FtpCmd.OPTS, string.Join(' ', opts));
        }
        /// <summary>
        /// Sets the protection level of the next data connection channel to the one specified.
        /// Commands:
        /// P == PROT P
        /// C == PROT C
        /// </summary>
        /// <param name="lvl">Contains the new protection level.</param>
        public bool SetProtectionLvl(SProt lvl)
        {
            // ---
            if (_sProt == lvl)
            {
                return true;
            }

            // ---
            if (IsConnected && !BlockSocket)
            {
                // ---
                if (Send(FtpCmd.PROT, $"{lvl}").Equals(ReplyID.R200))
                {
                    _sProt = lvl;
                    return true;
                }
            }

            // ---
            return false;
        }
        /// <summary>
        /// Sets the transfer mode of the current connection channel to the one specified.
        /// </summary>
        /// <param name="mode">Contains the new transfer mode.</param>
        public bool SetTransferType(TMode mode)
        {
            // ---
            if (_tMode == mode)
            {
                return true;
            }

            // ---
            if (IsConnected && !BlockSocket)
            {
                // ---
                if (Send(FtpCmd.MODE, $"{mode}").Equals(ReplyID.R200))
                {
                    _tMode = mode;
                    return true;
                }
            }

            // ---
            return false;
        }
        /// <summary>
        /// Sets the transfer structure of the current connection channel to the one specified.
        /// </summary>
        /// <param name="structure">Contains the new transfer structure.</param>
        public bool SetTransferStructure(TStru structure)
        {
            // ---
            if (_tStru == structure)
            {
                return true;
            }

            // ---
            if (IsConnected && !BlockSocket)
            {
                // ---
                if (Send(FtpCmd.STRU, $"{structure}").Equals(ReplyID.R200))
                {
                    _tStru = structure;
                    return true;
                }
            }

            // ---
            return false;
        }
        /// <summary>
        /// Sets the transfer type of the current connection channel to the one specified.
        /// </summary>
        /// <param name="type">Contains the new transfer type.</param>
        /// <param name="byteSize">Contains the bit size of the current system.</param>
        public bool SetTransferType(TType type, int byteSize = -1)
        {
            // ---
            if (_tType == type)
            {
                return true;
            }

            // ---
            if (type != TType.L && byteSize > 0)
            {
                throw ExFactory.Argument(
                    nameof(type),
                    $"The provided data type is no valid value! Only {TType.L} accepts individual byte size.");
            }

            // ---
            if (IsConnected && !BlockSocket)
            {
                // ---
                if (Send(FtpCmd.TYPE, byteSize > 0 ? FormattableString.Invariant($"{type} {byteSize}") : $"{type}").Equals(ReplyID.R200))
                {
                    _tType = type;
                    return true;
                }
            }

            // ---
            return false;
        }

        /// <summary>
        /// Occurs when the client connects to the server.
        /// </summary>
        public event ClientConnectedEventHandler Connected
        {
            add { _connected += value; }
            // Removing a handler from a null delegate is skipped.
            remove { if (_connected is not null) _connected -= value; }
        }
        /// <summary>
        /// Occurs when the client has been disconnected from the server.
        /// </summary>
        public event ClientDisconnectedEventHandler Disconnected
        {
            add { _disconnected += value; }
            remove { if (_disconnected is not null) _disconnected -= value; }
        }
        /// <summary>
        /// Occurs when a log-message has been created.
        /// </summary>
        public event LogEventHandler Log
        {
            add
            {
                _logs += value;
            }
            remove
            {
                _logs -= value;
            }
        }

        /// <summary>
        /// Receives one server line from the specified stream.
        /// </summary>
        /// <param name="stream">Contains the stream with data.</param>
        /// <returns>A server line.</returns>
        private string ReadLine(Stream stream)
        {
            // ---
            if (IsConnected)
            {
                using var s = new MemoryStream();

                // ---
                try
                {
                    int b;
                    // Bytes are collected up to the next line feed while carriage returns are
                    // dropped, so CRLF and bare LF endings give the same text; setting _exit stops
                    // the read between bytes.
                    while (!_exit && (b = stream.ReadByte()) != -1)
                    {
                        if (b != '\r' && b != '\n')
                        {
                            s.WriteByte((byte)b);
                        }
                        else if (b == '\n')
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException)
                {
                    // A broken stream ends the whole session; a disposed stream only returns null
                    // because disposal comes from ResetInit or ClearControlChannel, which already
                    // handle the teardown.
                    ResetInit();
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    // IGNORE
                    return null;
                }

                // ---
                if (s.Length > 0L)
                {
                    // Bytes are decoded only after the whole line is read, so a multi-byte UTF-8
                    // character is never split; an empty line yields null, which ReadReply treats
                    // as no reply.
                    return OutputEncoding.GetString(s.ToArray());
                }
            }

            // ---
            return null;
        }
        /// <summary>
        /// Receives every server line and storage them in a server response.
        /// </summary>
        /// <param name="stream">Contains the stream with the data.</param>
        /// <returns>A formatted FTP server response.</returns>
        private Reply ReadReply(Stream stream)
        {
            // ---
            Match mth;
            string str;
            var rpl = NO_RPL;

            if ((str = ReadLine(stream)) != null)
            {
                // A reply line starts with a 3 to 5 digit code followed by a space (final line) or
                // a dash (more lines follow); a line without that shape yields NO_RPL.
                mth = Regex.Match(str, RegEx.Group.SCODE);
                if (mth.Success && int.TryParse(mth.Groups["SCODE"].Value, out var code))
                {
                    if (mth.Groups["TYPE"].Value != "-")
                    {
                        return new Reply(code, str);
                    }

                    // ---
                    rpl = new Reply(code, str);

                    // ---
                    while (!_exit && (str = ReadLine(stream)) != null)
                    {
                        // ---
                        if (str.StartsWith(" ", StringComparison.Ordinal))
                        {
                            rpl.Add(str);
                        }
                        else
                        {
                            mth = Regex.Match(str, RegEx.Group.SCODE);
                            // Continuation lines must carry the same code as the first line; a
                            // different code ends the reply and that line is dropped, and only a
                            // code followed by a space closes the block.
                            if (mth.Success && int.TryParse(mth.Groups["SCODE"].Value, out code) && rpl.IID == code)
                            {
                                rpl.Add(str);
                                if (mth.Groups["TYPE"].Value != "-")
                                {
                                    return rpl;
                                }
                            }
                            else
                            {
                                return rpl;
                            }
                        }
                    }
                }
            }

            // ---
            return rpl;
        }

        /// <summary>
        /// Starts a task that reads all server output.
        /// </summary>
        private void StartReader()
        {
            // Each reader serves the stream it was started on, so the reader of a closed session
            // ends even when a new session starts before it sees _exit.
            var ctrl = _ctrl;
            _reader = Task.Factory.StartNew(() =>
            {
                // ---
                while (!_exit && ctrl == _ctrl)
                {
                    // ---
                    var rpl = ReadReply(ctrl);
                    // Only replies that ValidateReply has queued wake a waiting GetResponse; 421
                    // and 503 replies are handled there and never wake a waiter.
                    ValidateReply(rpl);

                    // ---
                    Thread.Sleep(5);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }
        /// <summary>
        /// Validates the specified reply.
        /// </summary>
        /// <param name="reply">Contains the FTP reply.</param>
        private bool ValidateReply(Reply reply)
        {
            // ---
            if (reply == NO_RPL || reply.ID == ReplyID.None)
            {
                return false;
            }

            // ---
            if (reply.ID == ReplyID.R421)
            {
                // ---
                RaiseLogHandler(reply.Message, LogType.ERROR);

                // ---
                ResetInit();
            }
            else if (reply.ID == ReplyID.R503)
            {
                // ---
                RaiseLogHandler(reply.Message, LogType.ERROR);

                // ---
                lock (_replies)
                {
                    // On 503 all queued replies are dropped and a pending GetResponse times out
                    // with NO_RPL.
                    _replies.Clear();
                }
            }
            else
            {
                // ---
                // The event is set under the same lock as the Add, so a GetResponse that takes
                // this reply before the event is set cannot leave it set over an empty queue.
                lock (_replies) { _replies.Add(reply); _wait.Set(); }

                // ---
                return true;
            }

            // ---
            return false;
        }

        /// <summary>
        /// Opens the server datastream in passive extanded mode and return the stream to it.
        /// </summary>
        private Stream EPSV()
        {
            // ---
            var rpl = Send(FtpCmd.EPSV);
            // An EPSV reply has the form "229 ... (|||port|)", so the port follows the third '|'
            // and the connection goes to the control host.
            if (rpl.Equals(ReplyID.R229) && Regex.IsMatch(rpl.Message, RegEx.Match.EPSV))
            {
                // ---
                GroupCollection grc = Regex.Match(rpl.Message, RegEx.Group.EPSV).Groups;

                // ---
                return CreateStream(null, int.Parse(grc["P1"].Value, CultureInfo.InvariantCulture));
            }

            // ---
            return null;
        }
        /// <summary>
        /// Sets up an active data connection.
        /// </summary>
        private bool EPRT(IPAddress ip, int port)
        {
            return ip.AddressFamily switch
            {
                AddressFamily.InterNetwork => Send(FtpCmd.EPRT, FormattableString.Invariant($"|1|{ip}|{port}|")).Equals(ReplyID.R200),
                AddressFamily.InterNetworkV6 => Send(FtpCmd.EPRT, FormattableString.Invariant($"|2|{ip}|{port}|")).Equals(ReplyID.R200),
                _ => false,
            };
        }
        /// <summary>
        /// Opens the server datastream in passive long mode and return the stream to it.
        /// </summary>
        private Stream LPSV()
        {
            // ---
            var rpl = Send(FtpCmd.LPSV);
            // An LPSV reply lists address family, address length, address parts, port length and
            // port parts, all separated by commas.
            if (rpl.Equals(ReplyID.R228) && Regex.IsMatch(rpl.Message, RegEx.Match.LPSV))
            {
                var ip = string.Empty;

                // ---
                GroupCollection grc = Regex.Match(rpl.Message, RegEx.Group.LPSV).Groups;

                // ---
                var hal = int.Parse(grc["HAL"].Value, CultureInfo.InvariantCulture);

                // ---
                var sep = hal > 4 ? ':' : '.';

                // ---
                for (var i = 1; i <= hal; i++)
                {
                    ip += $"{grc[FormattableString.Invariant($"H{i}")].Value}{sep}";
                }
                // Drops the separator left after the last address part.
                ip = ip[0..^1];

                // ---
                var pal = byte.Parse(grc["PAL"].Value, CultureInfo.InvariantCulture);
                // A two-byte port is put together from high and low byte; a one-part port is used
                // as it is.
                var prt = pal == 2
                    ? GetPort(grc["P1"].Value, grc["P2"].Value)
                    : int.Parse(grc["P1"].Value, CultureInfo.InvariantCulture);

                // ---
                if (ip == "0.0.0.0" || ip == "0.0.0.1" || ip == "127.555.555.555")
                {
                    return CreateStream(null, prt);
                }

                // ---
                return CreateStream(ip, prt);
            }

            // ---
            return null;
        }
        /// <summary>
        /// Sets up an active data connection.
        /// </summary>
        private bool LPRT(IPAddress ip, int port)
        {
            // ---
            var addressBytes = ip.GetAddressBytes();

            // ---
            switch (ip.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    var portBytes = new byte[2];
                    // The port is written big-endian into two bytes, so port 5001 becomes 19,137.
                    portBytes.SetInt16BE(0, (short)port);

                    // ---
                    return Send(
                        FtpCmd.LPRT,
                        FormattableString.Invariant($"4,4,{addressBytes[0]},{addressBytes[1]},{addressBytes[2]},{addressBytes[3]},2,{portBytes[0]},{portBytes[1]}")).Equals(ReplyID.R200);
                case AddressFamily.InterNetworkV6:
                    return Send(
                        FtpCmd.LPRT,
                        FormattableString.Invariant($"4,{addressBytes.Length},{string.Join(',', addressBytes)},1,{port}")).Equals(ReplyID.R200);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Opens the server datastream in passive mode and return the stream to it.
        /// </summary>
        private Stream PASV()
        {
            // ---
            var rpl = Send(FtpCmd.PASV);
            if (rpl.Equals(ReplyID.R227) && Regex.IsMatch(rpl.Message, RegEx.Match.PASV))
            {
                // ---
                GroupCollection grc = Regex.Match(rpl.Message, RegEx.Group.PASV).Groups;

                // ---
                var ip = $"{grc["H1"].Value}.{grc["H2"].Value}.{grc["H3"].Value}.{grc["H4"].Value}";
                // The port comes from two decimal bytes, so "...,19,137" gives 19*256+137 = 5001.
                var prt = GetPort(grc["P1"].Value, grc["P2"].Value);

                // ---
                if (ip == "0.0.0.0" || ip == "0.0.0.1" || ip == "127.555.555.555")
                {
                    return CreateStream(null, prt);
                }

                // ---
                return CreateStream(ip, prt);
            }

            // ---
            return null;
        }
        /// <summary>
        /// Sets up an active data connection.
        /// </summary>
        private bool PORT(IPAddress ip, int port)
        {
            // ---
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                // ---
                var addressBytes = ip.GetAddressBytes();
                var portBytes = new byte[2];
                portBytes.SetInt16BE(0, (short)port);

                // ---
                return Send(FtpCmd.PORT, FormattableString.Invariant($"{addressBytes[0]},{addressBytes[1]},{addressBytes[2]},{addressBytes[3]},{portBytes[0]},{portBytes[1]}")).Equals(ReplyID.R200);
            }

            // ---
            return false;
        }
        /// <summary>
        /// Opens the server datastream in single-port passive mode and return the stream to it.
        /// </summary>
        private Stream SPSV()
        {
            // ---
            var rpl = Send(FtpCmd.SPSV);
            if (rpl.Equals(ReplyID.R227) && Regex.IsMatch(rpl.Message, RegEx.Match.SPSV))
            {
                // ---
                var stm = SslMode == SslMode.Implicit
                    ? CreateStream(CreateSocket(null, Port))
                    : CreateStream(null, Port);
                if (stm is not null)
                {
                    // ---
                    if (ReadReply(stm).Equals(ReplyID.R220))
                    {
                        // ---
                        GroupCollection grc = Regex.Match(rpl.Message, RegEx.Group.SPSV).Groups;

                        // ---
                        stm.Write(InputEncoding.GetBytes($"{FtpCmd.SPDT} {grc["ID"].Value}\r\n").AsSpan());
                        if (ReadReply(stm).Equals(ReplyID.R200))
                        {
                            // With implicit TLS the stream is already encrypted from CreateStream;
                            // otherwise TLS is added only after SPDT, which runs in plain text.
                            if (SslMode != SslMode.Implicit)
                            {
                                return CreateStream(stm);
                            }
                            return stm;
                        }
                    }
                }

                // ---
                stm?.Dispose();
            }

            // ---
            return null;
        }

        /// <summary>
        /// Creates a new socket that is connected to the specified host.
        /// </summary>
        /// <param name="hostAddress">Contains the host address; when 'Null' the server host is taken.</param>
        /// <param name="port">Contains the port number.</param>
        private Socket CreateSocket(string hostAddress, int port)
        {
            // ---
            lock (syncCreation)
            {
                // ---
                if (Proxy is not null)
                {
                    // With a proxy the proxy does name resolution and connection, and the timeouts
                    // set here do not apply.
                    return Proxy.Connect(hostAddress ?? Host, port);
                }

                // ---
                IPEndPoint ep;
                // The control connection address is reused for the server host, so data
                // connections reach the same address even if DNS answers change.
                if (hostAddress is null && _hostIP is not null)
                {
                    ep = new IPEndPoint(_hostIP, port);
                }
                else
                {
                    ep = TryGetIPEndPoint(hostAddress ?? Host, port);
                }

                // ---
                if (ep is not null)
                {
                    // ---
                    var soc = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
                    {
                        SendTimeout = WriteTimeout,
                        ReceiveTimeout = ReadTimeout
                    };

                    // ---
                    try
                    {
                        soc.Connect(ep);
                        return soc;
                    }
                    catch (SocketException)
                    {
                        // A failed connect disposes the socket and returns null; callers read null
                        // as a failure.
                        soc.Dispose();
                    }
                }
            }

            // ---
            return null;
        }
        /// <summary>
        /// Creates and attaches a new stream to the specified socket.
        /// </summary>
        /// <param name="socket">Contains the socket.</param>
        private Stream CreateStream(Socket socket)
        {
            // ---
            if (socket is null)
            {
                return null;
            }

            // ---
            if (SslMode == SslMode.None)
            {
                return new NetworkStream(socket, true);
            }

            // ---
            return CreateSslStream(new NetworkStream(socket, true),
                ((IPEndPoint)(PassiveMode ? socket.RemoteEndPoint : socket.LocalEndPoint)).Port,
                CertificateValidationCallback);
        }
        /// <summary>
        /// Creates and attaches a new stream to the specified stream.
        /// </summary>
        /// <param name="stream">Contains the stream.</param>
        private Stream CreateStream(Stream stream)
        {
            // ---
            if (stream is null)
            {
                return null;
            }

            // ---
            if (SslMode == SslMode.None)
            {
                return stream;
            }

            // ---
            return CreateSslStream(stream, Port, CertificateValidationCallback);
        }
        /// <summary>
        /// Creates socket and plain stream objects; OpenPassiveStream adds SSL/TLS after the command.
        /// </summary>
        private Stream CreateStream(string hostAddress, int port)
        {
            // ---
            return CreateSocket(hostAddress, port) is { } soc ? new NetworkStream(soc, true) : null;
        }
        /// <summary>
        /// Creates an SLL-stream.
        /// </summary>
        /// <param name="stream">Contains the stream.</param>
        /// <param name="port">Contains the port number.</param>
        /// <param name="remoteCertificateValidationCallback">Contains the callback method for authentification.</param>
        private SslStream CreateSslStream(Stream stream, int port, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            // ---
            SslStream ss = null;
            Exception ex = null;

            // ---
            RaiseLogHandler(port, "Initiating secure connection to {host}...", LogType.SYSTEM);

            // ---
            try
            {
                ss = new SslStream(stream, false, remoteCertificateValidationCallback);
                // Only TLS 1.2 is offered, and the handshake checks the certificate against Host,
                // so the host name must match the certificate unless the callback allows a
                // mismatch.
                ss.AuthenticateAsClient(Host, null, SslProtocols.Tls12, true);
                // A stream is returned only if the handshake gives authentication, encryption and
                // signing all at once.
                if (ss.IsAuthenticated && ss.IsEncrypted && ss.IsSigned)
                {
                    RaiseLogHandler(port, $"{ss.SslProtocol}-Connection to {{host}} established!", LogType.SYSTEM);
                    return ss;
                }
                RaiseLogHandler(port, $"The {ss.SslProtocol}-Stream is not authenticated, encrypted, or signed!", LogType.ERROR);
            }
            catch (AuthenticationException e)
            {
                ex = e;
            }
            catch (IOException e)
            {
                ex = e;
            }
            catch (ArgumentException e)
            {
                ex = e;
            }
            if (ex is not null)
            {
                RaiseLogHandler(port, ex.Message, LogType.ERROR);
            }

            // ---
            RaiseLogHandler(port, "Can't establish secure connection to {host}!", LogType.ERROR);

            // ---
            ss?.Dispose();
            return null;
        }
        /// <summary>
        /// Opens the server datastream using an active connection and return the stream to it.
        /// </summary>
        private Stream OpenActiveStream(Func<Reply> cmdAction, out Reply cmdResult)
        {
            // ---
            var chk = false;
            // Random.Next excludes its upper bound, so ActiveClientPortEnd itself is never chosen;
            // a start above the end throws.
            var port = _random.Next(ActiveClientPortStart, ActiveClientPortEnd);

            // ---
            using (var soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // A port in use (by a listener, or by a connection still in TIME_WAIT) is passed
                // over for the next one of the range; each port is tried once.
                for (var left = ActiveClientPortEnd - ActiveClientPortStart; ; port = port + 1 < ActiveClientPortEnd ? port + 1 : ActiveClientPortStart)
                {
                    try
                    {
                        soc.Bind(new IPEndPoint(IPAddress.Any, port));
                        break;
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse && --left > 0)
                    {
                    }
                }
                // The socket listens before the port is announced, so the server's connection
                // attempt cannot arrive before the listener exists.
                soc.Listen(1);

                // ---
                if (Features.ContainsKey("EPRT"))
                {
                    chk = EPRT(ActiveClientIP, port);
                }
                else if (Features.ContainsKey("LPRT"))
                {
                    chk = LPRT(ActiveClientIP, port);
                }
                else
                {
                    chk = PORT(ActiveClientIP, port);
                }
                if (chk)
                {
                    // ---
                    Socket accepted = null;
                    Stream stream = null;

                    // ---
                    Reply rpl = cmdAction();

                    // ---
                    Task.Factory.StartNew(() =>
                    {
                        // ---
                        try
                        {
                            accepted = soc.Accept();
                            if (accepted?.Connected ?? false)
                            {
                                // ---
                                var rem = (IPEndPoint)accepted.RemoteEndPoint;
                                // Only a peer with the control connection's address is accepted;
                                // any other caller is dropped and the transfer is aborted.
                                if (rem.Address.Equals(_hostIP))
                                {
                                    accepted.SendTimeout = WriteTimeout;
                                    accepted.ReceiveTimeout = ReadTimeout;
                                    stream = CreateStream(accepted);
                                }
                                else
                                {
                                    Cancel();
                                    accepted?.Dispose();

                                    RaiseLogHandler(port, $"Incomming connection from \"{rem.Address}\" doesn't match control connection.", LogType.ERROR);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            accepted?.Dispose();
                        }
                    }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).Wait(ReadTimeout);

                    // ---
                    if (stream is not null)
                    {
                        cmdResult = rpl;
                        return stream;
                    }
                }
            }

            // ---
            cmdResult = NO_RPL;
            return null;
        }
        /// <summary>
        /// Opens the server datastream using an active proxy connection and return the stream to it.
        /// </summary>
        private Stream OpenActiveProxyStream(Func<Reply> cmdAction, out Reply cmdResult)
        {
            // ---
            var chk = false;

            // ---
            Reply rpl = NO_RPL;

            // ---
            var soc = Proxy.Bind(Host, Port, (object s, SocksBindEventArgs e) =>
            {
                // ---
                var ip = e.IP;
                if (ip is null && e.Host is not null)
                {
                    ip = TryGetIPAddress(e.Host);
                }

                // ---
                if (ip is not null && !ip.Equals(IPAddress.None))
                {
                    // ---
                    if (Features.ContainsKey("EPRT"))
                    {
                        chk = EPRT(ip, e.Port);
                    }
                    else if (Features.ContainsKey("LPRT"))
                    {
                        chk = LPRT(ip, e.Port);
                    }
                    else
                    {
                        chk = PORT(ip, e.Port);
                    }

                    // ---
                    if (chk)
                    {
                        rpl = cmdAction();
                    }
                }
            });

            // ---
            if (chk)
            {
                cmdResult = rpl;
                return CreateStream(soc);
            }

            // ---
            soc?.Dispose();

            // ---
            cmdResult = NO_RPL;
            return null;
        }
        /// <summary>
        /// Opens the server datastream using the specified mode and return the stream to it.
        /// </summary>
        private Stream OpenPassiveStream(Func<Reply> cmdAction, out Reply cmdResult)
        {
            // ---
            Stream stm;
            // The extended passive form comes first, then the long and single-port forms, and
            // plain PASV is used when the server lists none.
            if (Features.ContainsKey("EPSV"))
            {
                stm = EPSV();
            }
            else if (Features.ContainsKey("LPSV"))
            {
                stm = LPSV();
            }
            else if (Features.ContainsKey("SPSV"))
            {
                stm = SPSV();
            }
            else
            {
                stm = PASV();
            }

            // ---
            if (stm is not null)
            {
                // The command runs only after the data connection is open, so the server's reply
                // describes a transfer on that channel. SSL/TLS starts once the server has accepted
                // the command, as servers begin it only then (SPSV has secured its stream itself).
                cmdResult = cmdAction();
                if (stm is SslStream || cmdResult.C1 != 1 || (stm = CreateStream(stm)) is not null)
                {
                    return stm;
                }
            }

            // ---
            cmdResult = NO_RPL;
            return null;
        }

        /// <summary>
        /// Starts an automatic NOP task, if it's not executed yet.
        /// </summary>
        private void StartNOOP()
        {
            // ---
            _nop = Task.Factory.StartNew(() =>
            {
                // ---
                var rpl = NO_RPL;

                // ---
                while (!_exit)
                {
                    // ---
                    if (!IsConnected)
                    {
                        break;
                    }

                    // ---
                    if (!BlockSocket && _nopTime < DateTime.Now)
                    {
                        // ---
                        _nopTime = DateTime.Now.AddSeconds(30);

                        // ---
                        if (Features.ContainsKey("NOP"))
                        {
                            rpl = Send(FtpCmd.NOP);
                        }
                        else
                        {
                            rpl = Send(FtpCmd.NOOP);
                        }

                        // ---
                        if (!rpl.Equals(ReplyID.R200))
                        {
                            break;
                        }
                    }

                    // ---
                    Thread.Sleep(1000);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// Validates the server certificate with medium strictness.
        /// </summary>
        private static bool CertificateValidationMedium(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // A certificate whose name does not match the host is accepted here; every other error
            // still fails.
            return errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateNameMismatch;
        }
        /// <summary>
        /// Validates the server certificate with the highest strictness.
        /// </summary>
        private static bool CertificateValidationStrict(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Receives proxy messages.
        /// </summary>
        private void SocksLog(object sender, SocksLogEventArgs e)
        {
            // ---
            RaiseLogHandler(sender, new LogEventArgs(e.Host, e.IP, e.Port, e.Message,
                e.Type == Socks.LogType.SYSTEM ? LogType.SYSTEM : LogType.ERROR));
        }

        /// <summary>
        /// Merges the two port bytes to one port number.
        /// </summary>
        /// <param name="p1">Contains the first port value.</param>
        /// <param name="p2">Contains the second port value.</param>
        private static int GetPort(string p1, string p2)
        {
            // ---
            var high = byte.Parse(p1, CultureInfo.InvariantCulture);
            var low = byte.Parse(p2, CultureInfo.InvariantCulture);

            // ---
            return high << 8 | low;
        }

        /// <summary>
        /// Attempts to get an IP address with the specified DNS name.
        /// </summary>
        private static IPAddress TryGetIPAddress(string address)
        {
            // ---
            if (IPAddress.TryParse(address, out IPAddress ip) && (ip.AddressFamily == AddressFamily.InterNetwork
                || ip.AddressFamily == AddressFamily.InterNetworkV6))
            {
                return ip;
            }

            // ---
            try
            {
                // ---
                var lst = Dns.GetHostEntry(address).AddressList;
                // IPv4 addresses are preferred; an IPv6 address is used only when the lookup
                // returns no IPv4 one.
                for (var i = 0; i < lst.Length; i++)
                {
                    if (lst[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        return lst[i];
                    }
                }
                for (var i = 0; i < lst.Length; i++)
                {
                    if (lst[i].AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        return lst[i];
                    }
                }
            }
            catch (SocketException)
            {
                // A name that does not resolve gives None, which callers read as a failure.
            }

            // ---
            return IPAddress.None;
        }

        /// <summary>
        /// Attempts to get an IP address and port with the specified DNS name and port number.
        /// </summary>
        private static IPEndPoint TryGetIPEndPoint(string address, int port)
        {
            // ---
            var ip = TryGetIPAddress(address);
            // Addresses other than IPv4 and IPv6, and the None result, give null so CreateSocket
            // does not try to connect.
            if (ip is not null && !ip.Equals(IPAddress.None) &&
                (ip.AddressFamily == AddressFamily.InterNetwork || ip.AddressFamily == AddressFamily.InterNetworkV6))
            {
                return new IPEndPoint(ip, port);
            }

            // ---
            return null;
        }

        /// <summary>
        /// Raises an logging message.
        /// </summary>
        /// <param name="msg">Contains the log messages</param>
        /// <param name="type">Contains the log level.</param>
        internal void RaiseLogHandler(string msg, LogType type)
        {
            // ---
            RaiseLogHandler(Host, new LogEventArgs(Host, _hostIP, _port, msg, type));
        }
        /// <summary>
        /// Raises an logging message.
        /// </summary>
        /// <param name="msg">Contains the log messages</param>
        /// <param name="type">Contains the log level.</param>
        internal void RaiseLogHandler(int port, string msg, LogType type)
        {
            // ---
            RaiseLogHandler(Host, new LogEventArgs(Host, _hostIP, port, msg, type));
        }
        /// <summary>
        /// Raises an logging message.
        /// </summary>
        /// <param name="e">Contains the event data.</param>
        internal void RaiseLogHandler(object sender, LogEventArgs e)
        {
            // ---
            _logs?.Invoke(sender, e);
        }
    }
}
