/*
 * Lists the files of a folder, and of its subfolders when searchOption asks for them, that match a
 * search pattern, and wraps each full path in a FileData that also keeps the bare file name.
 */
using System.IO;
using System.Linq;

namespace ObleZo
{
    // The files of a folder, as FileData.
    public class FileData
    {
        public readonly string Name;
        public readonly string Path;

        public FileData(string sPath)
        {
            Path = sPath;
            Name = System.IO.Path.GetFileName(sPath);
        }
    }

    public static class FastDirectoryEnumerator
    {
        public static FileData[] GetFiles(string sPath, string sSearchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(sPath, sSearchPattern, searchOption).Select(f => new FileData(f)).ToArray();
        }
    }
}
