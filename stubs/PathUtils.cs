// Stand-in for the host program's path helpers library: only the members that CanadianEFT calls.
using System.IO;

namespace Sage.IO
{
    public static class PathUtils
    {
        /// <summary>True for a fully qualified path, which is used as it is given.</summary>
        public static bool IsPath(string name)
        {
            return Path.IsPathFullyQualified(name);
        }

        public static bool HasLeadingSeparator(string name)
        {
            return name.StartsWith(Path.DirectorySeparatorChar) || name.StartsWith(Path.AltDirectorySeparatorChar);
        }

        public static void AddLeadingSeparator(ref string name)
        {
            name = Path.DirectorySeparatorChar + name;
        }

        /// <summary>Joins the folder and the name with exactly one separator between them.</summary>
        public static string Combine(string folder, string name)
        {
            return folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                   + Path.DirectorySeparatorChar
                   + name.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
