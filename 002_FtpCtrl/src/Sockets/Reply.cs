using System;
using System.Collections.Generic;
using System.Linq;
using FtpCtrl.Tools;

namespace FtpCtrl.Sockets
{
    /// <summary>
    /// Represents one FTP server reply, single- or multi-line.
    /// </summary>
    public sealed class Reply
    {
        /// <summary>
        /// Contains every line of the reply, the code prefix kept.
        /// </summary>
        private readonly List<string> _lines = new();

        /// <summary>
        /// Initializes a new instance of <see cref="Reply"/>.
        /// </summary>
        /// <param name="code">Contains the numeric reply code.</param>
        /// <param name="line">Contains the first line of the reply, including the code.</param>
        public Reply(int code, string line)
        {
            IID = code;
            ID = ToolBox.ParseReply(code);
            _lines.Add(line);
        }

        /// <summary>
        /// Gets the first digit of the reply code.
        /// </summary>
        public int C1 => IID > 0 ? IID.ToString()[0] - '0' : 0;

        /// <summary>
        /// Gets the reply as <see cref="ReplyID"/>.
        /// </summary>
        public ReplyID ID { get; }

        /// <summary>
        /// Gets the numeric reply code.
        /// </summary>
        public int IID { get; }

        /// <summary>
        /// Gets all lines of the reply joined with CRLF.
        /// </summary>
        public string Message => String.Join("\r\n", _lines);

        /// <summary>
        /// Appends a line of a multi-line reply.
        /// </summary>
        /// <param name="line">Contains the line to append.</param>
        public void Add(string line) => _lines.Add(line);

        /// <summary>
        /// Determines whether the reply is one of the specified IDs.
        /// </summary>
        /// <param name="ids">Contains the accepted IDs.</param>
        /// <returns><see langword="true"/> if <see cref="ID"/> is one of them.</returns>
        public bool Equals(params ReplyID[] ids) => ids.Contains(ID);
    }
}
