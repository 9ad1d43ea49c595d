using System;
using System.Diagnostics;
using System.IO;
using Automation.Common.Configuration;

namespace Automation.Common
{
    /// <summary>Routines shared by the editor's parts.</summary>
    public class Routines
    {
        public enum CertificateTypes
        {
            LocalBot,
            CloudBot,
            Factory,
            CommunityAssistant,
            CommunityAssistantTrial
        }

        public enum StartUpModes
        {
            Normal,
            Tray
        }

        /// <summary>Normal shows the editor at start; Tray starts it hidden.</summary>
        public static StartUpModes StartUpMode = StartUpModes.Normal;

        /// <summary>Handle of the editor window, set when it is brought forward.</summary>
        public static IntPtr EditorHandle;

        /// <summary>The program's folder; tasks must lie under it.</summary>
        public static string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        public static string GetProductTitle()
        {
            return ProductConfiguration.GetValue(ProductComponents.Configurator, "Preferences", "Product Title",
                "Task Editor");
        }

        public static string GetProductName(bool withVersion)
        {
            return withVersion ? GetProductTitle() + " " + AppConstants.ApplicationVersion : GetProductTitle();
        }

        public static bool IsValidAAPath(string fileName)
        {
            return Path.GetFullPath(fileName).StartsWith(GetApplicationPath() + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the help page of the topic (Help/&lt;topic&gt;.html beside the program) in the system's
        /// viewer, waiting for the viewer to close when asked. A failure is logged.
        /// </summary>
        public static void ShowHelp(int topicId, bool wait)
        {
            try
            {
                var process = Process.Start(Path.Combine(GetApplicationPath(), "Help", topicId + ".html"));
                if (wait && process != null) process.WaitForExit();
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to show help topic " + topicId,
                    string.Empty, ex);
            }
        }
    }
}
