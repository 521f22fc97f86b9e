using System.Net;

namespace FtpCtrl.Sockets;

/// <summary>
/// FtpCtrl: A log event arguments container.
/// </summary>
public class LogEventArgs : EventArgs
{
    #region Constructor & Props

    /// <summary>
    /// Initializes a new instance of <see cref="LogEventArgs"/>.
    /// </summary>
    /// <param name="host">Host name / IP.</param>
    /// <param name="ip">Host IP.</param>
    /// <param name="port">Host port.</param>
    /// <param name="msg">Log message.</param>
    /// <param name="type">Log level.</param>
    public LogEventArgs(string host, IPAddress ip, int port, string msg, LogType type)
    {
        Host = host;
        IP = ip;
        Port = port;
        Type = type;
        // Local time, not UTC.
        Time = DateTime.Now;

        if (!string.IsNullOrEmpty(msg))
        {
            // Line breaks are flattened so each log entry stays on one line.
            msg = msg.Replace("\r\n", " ", StringComparison.Ordinal)
                     .Replace("\n", " ", StringComparison.Ordinal);

            if (ip == null || host == $"{ip}")
                msg = msg.Replace("{host}", $"{host}:{port}", StringComparison.Ordinal);
            else
                msg = msg.Replace("{host}", $"{host} ({ip}:{port})", StringComparison.Ordinal);
        }

        Message = msg;
    }

    /// <summary>
    /// Gets the host name.
    /// </summary>
    public string Host { get; }

    /// <summary>
    /// Gets the host IP.
    /// </summary>
    public IPAddress IP { get; }

    /// <summary>
    /// Gets the host port.
    /// </summary>
    public int Port { get; }

    /// <summary>
    /// Gets the log message.
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// Gets the log level.
    /// </summary>
    public LogType Type { get; }

    /// <summary>
    /// Gets the time this log was raised.
    /// </summary>
    public DateTime Time { get; }
    #endregion
}
