#region

using System.IO;
using System.Reflection;

#endregion

namespace Helpers.Common
{
    /// <summary>
    /// General helpers shared by the Helpers libraries.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The folder of the running program's entry assembly, ending in a directory separator so a
        /// file name can be appended to it directly.
        /// </summary>
        public static string GetExecutingExePath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
        }
    }
}
