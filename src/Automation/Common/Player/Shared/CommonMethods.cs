using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Automation.Common.Player.Shared
{
    /// <summary>
    /// Starts the player program, ConsolePlayer, which ships in the editor's folder
    /// (Routines.GetApplicationPath), where Settings.xml is too.
    /// </summary>
    public static class CommonMethods
    {
        /// <summary>
        /// Starts ConsolePlayer with the arguments: "task file" debug runFromStep startIndex
        /// (e.g. "C:\t.xml" True False 0). The path has no extension, so Windows finds
        /// ConsolePlayer.exe and Mono finds the native bundle that keeps the process name
        /// ConsolePlayer. Throws when the player cannot be started.
        /// </summary>
        public static void Start(string taskFilePath, bool debug, bool runFromStep, int startIndex)
        {
            string folder = Routines.GetApplicationPath();
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(folder, "ConsolePlayer"));
            info.Arguments = string.Format(CultureInfo.InvariantCulture, "\"{0}\" {1} {2} {3}", taskFilePath, debug, runFromStep, startIndex);
            info.UseShellExecute = false;
            // A bundled player resolves its own folder (and Settings.xml) from the working folder.
            info.WorkingDirectory = folder;
            Process.Start(info);
        }
    }
}
