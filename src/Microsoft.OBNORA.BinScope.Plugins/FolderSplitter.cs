using System.Collections.Generic;
using System.IO;

namespace Microsoft.OBNORA.BinScope.Plugins
{
    /// <summary>
    /// Split a folder into its subitems (files and folders)
    /// </summary>
    public class FolderSplitter : ISplitter
    {
        public bool CanSplit(string path)
        {
            // Any existing directory is claimed, so this splitter also walks the folders the other
            // splitters return.
            if (Directory.Exists(path))
            {
                return true;
            }
            return false;
        }

        public IEnumerable<string> GetSubitems(string path)
        {
            // Returns files and subfolders at this level only; deeper entries come from later
            // splits.
            return Directory.GetFileSystemEntries(path);
        }
    }
}
