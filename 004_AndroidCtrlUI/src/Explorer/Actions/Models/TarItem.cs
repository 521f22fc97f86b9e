using AndroidCtrl.ADB.Device.BusyBox;
using SharedUI.Explorer;
using System.Collections.Generic;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    /// <summary>
    /// Model that implements one tar item
    /// </summary>
    public sealed class TarItem
    {
        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="path">The path to the element</param>
        /// <param name="elements">All elements with path</param>
        public TarItem(string path, List<string>? elements = null)
        {
            // Type and Compression keep their default values here, so Tar will treat this item as
            // an unknown type when creating.
            Path = path;
            // The list is kept as given and not copied, so later changes to it are seen by Tar.
            Elements = elements;
        }
        /// <summary>
        /// Extended constructor
        /// </summary>
        /// <param name="type">The type of element</param>
        /// <param name="path">The path to the element</param>
        /// <param name="elements">All elements with path</param>
        /// <param name="compression">The compression to use</param>
        public TarItem(ElementType type, string path, CompressionTar compression, List<string>? elements = null)
        {
            Type = type;
            Path = path;
            Elements = elements;
            Compression = compression;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The type of element
        /// </summary>
        public ElementType Type { get; set; }
        /// <summary>
        /// The path to the element
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// The compression to use
        /// </summary>
        public CompressionTar Compression { get; set; }
        /// <summary>
        /// All elements with path
        /// </summary>
        public List<string>? Elements { get; }
        #endregion
    }
}
