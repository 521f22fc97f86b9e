namespace FtpCtrl.Sockets
{
  /// <summary>
  /// Numeric values equal the reply codes, so a parsed code casts directly; Unknown marks a code
  /// outside this list.
  /// </summary>
  public enum ReplyID : int
  {
    /// <summary>Default value</summary>
    None = 0,

    /// <summary>Unknown</summary>
    Unknown = -1,

    /// <summary>Restart marker reply (In this case, the text is exact and not left to the particular implementation; it must read:MARK yyyy = mmmm where yyyy is User-process data stream marker, and mmmm server’s equivalent marker (note the spaces between markers and “=”).</summary>
    R110 = 110,

    /// <summary>Service ready in nnn minutes.</summary>
    R120 = 120,

    /// <summary>Data connection already open; transfer starting.</summary>
    R125 = 125,

    /// <summary>File status okay; about to open data connection.</summary>
    R150 = 150,

    /// <summary>Command okay.</summary>
    R200 = 200,

    /// <summary>Command not implemented, superfluous at this site.</summary>
    R202 = 202,

    /// <summary>System status, or system help reply.</summary>
    R211 = 211,

    /// <summary>Directory status.</summary>
    R212 = 212,

    /// <summary>File status.</summary>
    R213 = 213,

    /// <summary>Help message.[On how to use the server or the meaning of a particular non-standard command. This reply is useful only to the human user.]</summary>
    R214 = 214,

    /// <summary>NAME system type.[Where NAME is an official system name from the list in the Assigned Numbers document.]</summary>
    R215 = 215,

    /// <summary>Service ready for new user.</summary>
    R220 = 220,

    /// <summary>Service closing control connection.[Logged out if appropriate.]</summary>
    R221 = 221,

    /// <summary>Data connection open; no transfer in progress.</summary>
    R225 = 225,

    /// <summary>Closing data connection. [Requested file action successful (for example, file transfer or file abort).]</summary>
    R226 = 226,

    /// <summary>Entering Passive Mode (h1,h2,h3,h4,p1,p2).</summary>
    R227 = 227,

    /// <summary>Entering Long Passive Mode (long address, port).</summary>
    R228 = 228,

    /// <summary>Entering Extended Passive Mode (|||port|).</summary>
    R229 = 229,

    /// <summary>User logged in, proceed.</summary>
    R230 = 230,

    /// <summary>User logged out; service terminated.</summary>
    R232 = 232,

    /// <summary>Specifies that the server accepts the authentication mechanism specified by the client, and the exchange of security data is complete. A higher level nonstandard code created by Microsoft.</summary>
    R234 = 234,

    /// <summary>Specifies that the server accepts the authentication mechanism specified by the client, and the exchange of security data is complete.</summary>
    R235 = 235,

    /// <summary>Requested file action okay, completed.</summary>
    R250 = 250,

    /// <summary>Directory changed to root (CDUP).</summary>
    R253 = 253,

    /// <summary>“PATHNAME” created.</summary>
    R257 = 257,

    /// <summary>User name okay, need password.</summary>
    R331 = 331,

    /// <summary>Need account for login.</summary>
    R332 = 332,

    /// <summary>Requested security mechanism is accepted, and a security data exchange is required to complete the action.</summary>
    R334 = 334,

    /// <summary>Specifies that the server accepts the authentication data, and the server is willing to accept the current message level.</summary>
    R335 = 335,

    /// <summary>Specifies that the server accepts the authentication data, but the server requires a higher message level.</summary>
    R336 = 336,

    /// <summary>Requested file action pending further information.</summary>
    R350 = 350,

    /// <summary>Service not available, closing control connection.[This may be a reply to any command if the service knows it must shut down.]</summary>
    R421 = 421,

    /// <summary>Can’t open data connection.</summary>
    R425 = 425,

    /// <summary>Connection closed; transfer aborted.</summary>
    R426 = 426,

    /// <summary>A required security resource is not available.</summary>
    R431 = 431,

    /// <summary>Requested file action not taken.</summary>
    R450 = 450,

    /// <summary>Requested action aborted. Local error in processing.</summary>
    R451 = 451,

    /// <summary>Requested action not taken. Insufficient storage space in system, file unavailable or no access.</summary>
    R452 = 452,

    /// <summary>Syntax error, command unrecognized. [This may include errors such as command line too long.]</summary>
    R500 = 500,

    /// <summary>Syntax error in parameters or arguments.</summary>
    R501 = 501,

    /// <summary>Command not implemented.</summary>
    R502 = 502,

    /// <summary>Bad sequence of commands.</summary>
    R503 = 503,

    /// <summary>Command not implemented for that parameter.</summary>
    R504 = 504,

    /// <summary>Policy requires using Kerberos authentication.</summary>
    R522 = 522,

    /// <summary>Not logged in.</summary>
    R530 = 530,

    /// <summary>Need account for storing files.</summary>
    R532 = 532,

    /// <summary>Command protection level denied for policy reasons.</summary>
    R533 = 533,

    /// <summary>Request denied for policy reasons.</summary>
    R534 = 534,

    /// <summary>Failed security check (hash, sequence, etc).</summary>
    R535 = 535,

    /// <summary>Requested PROT level not supported by mechanism.</summary>
    R536 = 536,

    /// <summary>Command protection level not supported by security mechanism.</summary>
    R537 = 537,

    /// <summary>Requested action not taken. File not found, no access.</summary>
    R550 = 550,

    /// <summary>Requested action aborted. Page type unknown.</summary>
    R551 = 551,

    /// <summary>Requested file action aborted. Exceeded storage allocation (for current directory or dataset).</summary>
    R552 = 552,

    /// <summary>Requested action not taken. File name not allowed.</summary>
    R553 = 553,

    /// <summary>Integrity protected reply.</summary>
    R631 = 631,

    /// <summary>Confidentiality and integrity protected reply.</summary>
    R632 = 632,

    /// <summary>Confidentiality protected reply.</summary>
    R633 = 633
  }
}
