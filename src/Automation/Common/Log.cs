using System;
using System.IO;

namespace Automation.Common
{
    /// <summary>Writes the program's log file, TaskEditor.log beside the program.</summary>
    public static class Log
    {
        private static readonly object sync = new object();

        public enum Modules
        {
            Editor,
            TaskEditor
        }

        public enum LogTypes
        {
            Error,
            Information
        }

        public static string FilePath
        {
            get { return Path.Combine(Routines.GetApplicationPath(), "TaskEditor.log"); }
        }

        public static void Write(Modules module, LogTypes type, string message, string details, Exception ex)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3} {4}{5}", DateTime.Now, module, type, message,
                details, ex == null ? string.Empty : Environment.NewLine + ex);
            lock (sync)
            {
                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
        }
    }
}
