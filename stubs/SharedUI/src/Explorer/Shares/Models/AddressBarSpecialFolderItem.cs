// Stand-in for the missing SharedUI UI helper library: a shortcut shown by the address bar.
using System.Windows.Media.Imaging;

namespace SharedUI.Explorer.Shares.Models
{
    /// <summary>
    /// A named place the address bar offers for direct navigation.
    /// </summary>
    public sealed class AddressBarSpecialFolderItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddressBarSpecialFolderItem"/> class.
        /// </summary>
        /// <param name="name">The shown name.</param>
        /// <param name="path">The path navigated to.</param>
        /// <param name="icon">The shown icon.</param>
        public AddressBarSpecialFolderItem(string name, string path, BitmapSource icon)
        {
            Name = name;
            Path = path;
            Icon = icon;
        }

        public BitmapSource Icon { get; }

        public string Name { get; }

        public string Path { get; }
    }
}
