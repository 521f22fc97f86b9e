using System.IO;

namespace AndroidCtrlUI.Internal
{
	internal static class Extensions
	{
		/// <summary>
		/// Reports true when the file cannot be opened for exclusive reading, including when it
		/// does not exist.
		/// </summary>
		public static bool IsInUse(this FileInfo fileInfo)
		{
			try
			{
				using (FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None))
				{
					return (stream.Length < 0); //basically do nothing
				}
			}
			catch (IOException)
			{
				//the file is unavailable because it is:
				//still being written to
				//or being processed by another thread
				//or does not exist (has already been processed)

				return true;
			}
		}
	}
}
