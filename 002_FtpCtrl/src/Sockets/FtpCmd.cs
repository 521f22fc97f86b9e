namespace FtpCtrl.Sockets
{
  /// <summary>
  /// Numeric values are fixed; members ending in "p" are command parameters, not commands.
  /// </summary>
  public enum FtpCmd : int
  {
    /// <summary>
    /// ABORT ace
    /// </summary>
    ABOR = 0,

    /// <summary>
    /// ACCOUNT acc
    /// </summary>
    ACCT = 1,

    /// <summary>
    /// ADAT or AUTH
    /// </summary>
    ADAT = 2,

    /// <summary>
    /// ALLOCATE AvailableSpace
    /// </summary>
    ALLO = 3,

    /// <summary>
    /// APPEND path/fileName
    /// </summary>
    APPE = 4,

    /// <summary>
    /// AUTH arg
    /// </summary>
    AUTH = 5,

    /// <summary>
    /// AUTH parameter
    /// </summary>
    AUTHp = 6,

    /// <summary>
    /// AVBL
    /// </summary>
    AVBL = 7,

    /// <summary>
    /// CCC
    /// </summary>
    CCC = 8,

    /// <summary>
    /// CDUP
    /// </summary>
    CDUP = 9,

    /// <summary>
    /// CLNT clnt-name
    /// </summary>
    CLNT = 10,

    /// <summary>
    /// CONF
    /// </summary>
    CONF = 11,

    /// <summary>
    /// CSID client-name; client-version; client’s system type; then data
    /// </summary>
    CSID = 12,

    /// <summary>
    /// CWD path/name
    /// </summary>
    CWD = 13,

    /// <summary>
    /// DELETE path/name
    /// </summary>
    DELE = 14,

    /// <summary>
    /// DSIZ string
    /// </summary>
    DSIZ = 15,

    /// <summary>
    /// ENC secure-message
    /// </summary>
    ENC = 16,

    /// <summary>
    /// EPRT params (address,port,protocol)
    /// </summary>
    EPRT = 17,

    /// <summary>
    /// Extended passive mode
    /// </summary>
    EPSV = 18,

    /// <summary>
    /// ESTA
    /// </summary>
    ESTA = 19,

    /// <summary>
    /// ESTP
    /// </summary>
    ESTP = 20,

    /// <summary>
    /// FEAT
    /// </summary>
    FEAT = 21,

    /// <summary>
    /// HASH
    /// </summary>
    HASH = 22,

    /// <summary>
    /// HELP commands-list
    /// </summary>
    HELP = 23,

    /// <summary>
    /// LANG language-tag
    /// </summary>
    LANG = 24,

    /// <summary>
    /// List
    /// </summary>
    LIST = 25,

    /// <summary>
    /// LPRT longPort (lo - longAddress, po - longPort)
    /// </summary>
    LPRT = 26,

    /// <summary>
    /// LPSV
    /// </summary>
    LPSV = 27,

    /// <summary>
    /// MDTM path
    /// </summary>
    MDTM = 28,

    /// <summary>
    /// MDFile mod-time path/file
    /// </summary>
    MFF = 29,

    /// <summary>
    /// MFCT mod-time path
    /// </summary>
    MFCT = 30,

    /// <summary>
    /// MFMT mod-time path/file
    /// </summary>
    MFMT = 31,

    /// <summary>
    /// MIC secure-message
    /// </summary>
    MIC = 32,

    /// <summary>
    /// Make a directory
    /// </summary>
    MKD = 33,

    /// <summary>
    /// MLSD [path]
    /// </summary>
    MLSD = 34,

    /// <summary>
    /// MLST [path]
    /// </summary>
    MLST = 35,

    /// <summary>
    /// MODE mode-value
    /// </summary>
    MODE = 36,

    /// <summary>
    /// NLIST [path]
    /// </summary>
    NLST = 37,

    /// <summary>
    /// NOP
    /// </summary>
    NOP = 38,

    /// <summary>
    /// NOOP or NOP
    /// </summary>
    NOOP = 39,

    /// <summary>
    /// OPTIONS command param
    /// </summary>
    OPTS = 40,

    /// <summary>
    /// PASS password
    /// </summary>
    PASS = 41,

    /// <summary>
    /// Passive-mode
    /// </summary>
    PASV = 42,

    /// <summary>
    /// PBSZ args char, WebEx only
    /// </summary>
    PBSZ = 43,

    /// <summary>
    /// PBSZ parameter (0 to 2^32-1 decimal integer)
    /// </summary>
    PBSZp = 44,

    /// <summary>
    /// legacy specifying of client IPv4-address and port
    /// </summary>
    PORT = 45,

    /// <summary>
    /// PROT secure-type, secure-type:C,S,E,P
    /// </summary>
    PROT = 46,

    /// <summary>
    /// PROT parameter
    /// </summary>
    PROTp = 47,

    /// <summary>
    /// PWD
    /// </summary>
    PWD = 48,

    /// <summary>
    /// QUIT
    /// </summary>
    QUIT = 49,

    /// <summary>
    /// REIN
    /// </summary>
    REIN = 50,

    /// <summary>
    /// REST marker
    /// </summary>
    REST = 51,

    /// <summary>
    /// REST parameter
    /// </summary>
    RESTp = 52,

    /// <summary>
    /// RETR path/name
    /// </summary>
    RETR = 53,

    /// <summary>
    /// RMD path/name
    /// </summary>
    RMD = 54,

    /// <summary>
    /// RMDA path/name
    /// </summary>
    RMDA = 55,

    /// <summary>
    /// RNFR path/name
    /// </summary>
    RNFR = 56,

    /// <summary>
    /// RNTO path/name
    /// </summary>
    RNTO = 57,

    /// <summary>
    /// SITE site-command
    /// </summary>
    SITE = 58,

    /// <summary>
    /// SIZE path/name
    /// </summary>
    SIZE = 59,

    /// <summary>
    /// SMNT path
    /// </summary>
    SMNT = 60,

    /// <summary>
    /// SPDT
    /// </summary>
    SPDT = 61,

    /// <summary>
    /// Extended passive-mode
    /// </summary>
    SPSV = 62,

    /// <summary>
    /// STAT path/name
    /// </summary>
    STAT = 63,

    /// <summary>
    /// STORE path/name
    /// </summary>
    STOR = 64,

    /// <summary>
    /// STOU next-available-name
    /// </summary>
    STOU = 65,

    /// <summary>
    /// STRU structure-type
    /// </summary>
    STRU = 66,

    /// <summary>
    /// Get FTPd type
    /// </summary>
    SYST = 67,

    /// <summary>
    /// TYPE type-code
    /// </summary>
    TYPE = 68,

    /// <summary>
    /// TVFS
    /// </summary>
    TVFS = 69,

    /// <summary>
    /// USER username
    /// </summary>
    USER = 70,

    /// <summary>
    /// XCUP depricated
    /// </summary>
    XCUP = 71,

    /// <summary>
    /// XCWD depricated
    /// </summary>
    XCWD = 72,

    /// <summary>
    /// XMKD depricated
    /// </summary>
    XMKD = 73,

    /// <summary>
    /// XPWD depricated
    /// </summary>
    XPWD = 74,

    /// <summary>
    /// XRCP path/name
    /// </summary>
    XRCP = 75,

    /// <summary>
    /// XRMD path/name
    /// </summary>
    XRMD = 76,

    /// <summary>
    /// XRSQ path/name
    /// </summary>
    XRSQ = 77,

    /// <summary>
    /// XSEM path/currentFileName newName
    /// </summary>
    XSEM = 78,

    /// <summary>
    /// XSEN path/currentFileName newName
    /// </summary>
    XSEN = 79
  }
}
