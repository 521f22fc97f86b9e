using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.Internal;
using FtpCtrl.Sockets;
using FtpCtrlUI.Internal;
using SharedUI.Internal;
using SharedUI.XTools;

namespace FtpCtrlUI.Explorer.Log
{
  /// <summary>
  /// Includes the log view items and functionality.
  /// </summary>
  public sealed class LogView : IDisposable
  {
    #region Fields (1)

    private bool _disposed;

    private readonly string _clientID;
    private readonly IFtpClient _client;
    private ICommand _iClearLog;
    private ICommand _iExport;

    #endregion Fields
    #region Constructors (1)

    /// <summary>
    /// Constructor
    /// </summary>
    public LogView(string clientID)
    {
      // The id picks which manager instance to subscribe to; the instance is kept, so Dispose
      // unsubscribes from it even after the manager has removed the id.
      _clientID = clientID;
      // needed to register on client log events or user defined clients.
      _client = FtpManager.Instance(_clientID);
      _client.Log += LogHandler;
    }

    #endregion Constructors
    #region Properties (4)

    /// <summary>
    /// Returns all log elements.
    /// </summary>
    public ObservableCollection<LogViewItem> Elements { get; } = new ObservableCollection<LogViewItem>();

    /// <summary>
    /// Returns the clear log command.
    /// </summary>
    public ICommand IClearLog
    {
      get
      {
        return _iClearLog ?? (_iClearLog = new UICommand<string>(p =>
        {
          Elements?.Clear();
        }
        ));
      }
    }

    /// <summary>
    /// Returns the log export command.
    /// </summary>
    public ICommand IExport
    {
      get
      {
        return _iExport ?? (_iExport = new UICommand<string>(p =>
        {
          if (Elements != null)
          {
            // The export always targets the same file under the base path, so each export replaces
            // the previous one rather than appending.
            FileInfo logFile = new FileInfo(Path.Combine(Helper.BasePath, "log.ftp.txt"));
            if (logFile.Exists)
            {
              // Deleting first ensures no bytes from an older, longer log remain after the new
              // content is written.
              logFile.Delete();
              logFile.Refresh();
            }
            using (FileStream fileStream = logFile.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
              foreach (LogViewItem item in Elements)
              {
                // Line breaks inside a message are stripped so every log entry occupies exactly
                // one line, ending in CRLF, in UTF-8.
                fileStream.Write(Helper.UTF8.GetBytes($"{item.Message.Replace("\r", "", StringComparison.Ordinal).Replace("\n", "", StringComparison.Ordinal)}\r\n").AsSpan());
              }
              logFile.Refresh();
            }
          }
        }
        ));
      }
    }

    #endregion Properties
    #region Methods (2)

    // Public Methods (1) 

    /// <summary>
    /// Disposes the object.
    /// </summary>
    public void Dispose()
    {
      // Guarded so repeated Dispose calls do not unsubscribe twice or touch the manager again.
      if (!_disposed)
      {
        Elements?.Clear();
        _client.Log -= LogHandler;
        _disposed = true;
      }
      GC.SuppressFinalize(this);
    }

    // Private Methods (1) 

    /// <summary>
    /// Is used if a client log event is triggered.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The events.</param>
    private void LogHandler(object sender, LogEventArgs e)
    {
      // Log events may arrive from socket threads; the collection is bound to the UI, so it is
      // only changed on the dispatcher thread, without making the socket thread wait for it. No
      // application means the event is dropped.
      Application.Current?.Dispatcher.BeginInvoke(() =>
      {
        // limit the log list 
        if (Elements.Count > 500)
        {
          Elements.RemoveAt(0);
        }
        // A null event still triggers trimming but adds nothing.
        if (e != null)
        {
          Elements.Add(new LogViewItem(_clientID, e.Message, e.Type, e.Time));
        }
      }
      );
    }

    #endregion Methods
  }

  /// <summary>
  /// Includes a log tree view item.
  /// </summary>
  public sealed class LogViewItem : INotify
  {
    #region Fields (1)

    private readonly DateTime _time;

    #endregion Fields
    #region Constructors (1)

    /// <summary>
    /// Constructor
    /// </summary>
    public LogViewItem(string clientID, string msg, LogType type, DateTime time)
    {
      ID = clientID;
      Message = msg;
      LogType = type;
      _time = time;
    }

    #endregion Constructors
    #region Properties (3)

    /// <summary>
    /// Returns the assigned client control id.
    /// </summary>
    public string ID { get; }

    /// <summary>
    /// Returns the message
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// Returns the message type
    /// </summary>
    public LogType LogType { get; }

    /// <summary>
    /// Returns the message time.
    /// </summary>
    public string Time => _time.ToString("yyyy-MM-dd - HH:mm:ss", CultureInfo.InvariantCulture);

    #endregion Properties
  }
}
