// Stand-in for the missing SharedUI UI helper library: a registered drop/paste handler.
using System;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Pairs a source kind and its data type with the action that copies its items.
    /// </summary>
    public sealed class CopyHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CopyHandler"/> class.
        /// </summary>
        /// <param name="sender">The source kind it handles, matched against the text payload.</param>
        /// <param name="dataType">The data type the data object must carry.</param>
        /// <param name="action">The action that copies the items.</param>
        public CopyHandler(string sender, Type dataType, CopyWindow action)
        {
            Sender = sender;
            DataType = dataType;
            Action = action;
        }

        public CopyWindow Action { get; }

        public Type DataType { get; }

        public string Sender { get; }
    }
}
