// Stand-in for the native file dialog plug-in (SFB.StandaloneFileBrowser): prints the title and
// the filters and reads the path from standard input; an empty line cancels.
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        /// <summary>
        /// Returns the path typed, or an empty array when the line is empty.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string path = ReadPath(title, directory, extensions);
            return path.Length > 0 ? new string[] { path } : new string[0];
        }

        /// <summary>
        /// Returns the path typed, or an empty string when the line is empty.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return ReadPath(title + " (" + defaultName + ")", directory, extensions);
        }

        static string ReadPath(string title, string directory, ExtensionFilter[] extensions)
        {
            string filters = string.Join(", ", extensions.Select(f => f.Name + " (" + string.Join(";", f.Extensions.Select(e => "*." + e)) + ")"));
            Console.WriteLine(title + (directory.Length > 0 ? " [" + directory + "]" : "") + ": " + filters);
            Console.WriteLine("path (empty line cancels):");
            return (Console.ReadLine() ?? "").Trim();
        }
    }
}
