// Stand-in for the host scanner that loads the splitter plug-ins. It scans nothing: it splits
// each path with the plug-ins and prints the leaves, the binaries that the scanner would scan.
namespace Microsoft.OBNORA.BinScope
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// A plug-in that splits a path, such as a folder or a package, into the paths it holds.
    /// </summary>
    public interface ISplitter
    {
        bool CanSplit(string path);

        IEnumerable<string> GetSubitems(string path);
    }

    public static class BinScopeScanner
    {
        /// <summary>
        /// Set by a splitter that unpacks into a temporary folder: the folder's prefix (Key) and
        /// the package path that stands for it in reports (Value).
        /// </summary>
        public static KeyValuePair<string, string> PathStringReplacement;

        /// <summary>
        /// BinScopeHost plug-in-assembly path... : prints every leaf under each path, and the
        /// message of an item that can't be split.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: BinScopeHost <plug-in assembly> <path>...");
                return 2;
            }

            var splitters = new List<ISplitter>();
            foreach (Type type in Assembly.LoadFrom(Path.GetFullPath(args[0])).GetTypes())
            {
                if (typeof(ISplitter).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    splitters.Add((ISplitter)Activator.CreateInstance(type));
                }
            }

            for (int i = 1; i < args.Length; i++)
            {
                Split(splitters, args[i], new List<KeyValuePair<string, string>>());
            }
            return 0;
        }

        /// <summary>
        /// The first splitter that can split the path splits it, and each subitem is split in turn;
        /// replacements holds those of the packages around the path, innermost first.
        /// </summary>
        private static void Split(List<ISplitter> splitters, string path, List<KeyValuePair<string, string>> replacements)
        {
            ISplitter splitter = splitters.Find(s => s.CanSplit(path));
            if (splitter == null)
            {
                Console.WriteLine(Report(path, replacements));
                return;
            }

            IEnumerable<string> subitems;
            PathStringReplacement = new KeyValuePair<string, string>();
            try
            {
                subitems = splitter.GetSubitems(path);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: {1}", Report(path, replacements), e.Message);
                return;
            }

            if (PathStringReplacement.Key != null)
            {
                replacements = new List<KeyValuePair<string, string>>(replacements);
                replacements.Insert(0, PathStringReplacement);
            }
            foreach (string subitem in subitems)
            {
                Split(splitters, subitem, replacements);
            }
        }

        /// <summary>
        /// The path with each package's temporary folder put back to the package's path; '\' and
        /// '/' count alike, and the result uses '/'.
        /// </summary>
        private static string Report(string path, List<KeyValuePair<string, string>> replacements)
        {
            path = path.Replace('\\', '/');
            foreach (KeyValuePair<string, string> replacement in replacements)
            {
                string key = replacement.Key.Replace('\\', '/');
                if (path.StartsWith(key, StringComparison.Ordinal))
                {
                    path = replacement.Value.Replace('\\', '/') + path.Substring(key.Length);
                }
            }
            return path;
        }
    }
}
