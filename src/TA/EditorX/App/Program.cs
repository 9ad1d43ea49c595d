using System;
using System.Linq;
using System.Windows.Forms;
using Automation.Common;

namespace TA.EditorX.App
{
    internal static class Program
    {
        /// <summary>
        /// Starts the editor, or hands the command line to the editor already running and ends.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (!SingleInstanceApplication.Start(Environment.GetCommandLineArgs()))
                return;
            Shared.Routines.StartUpMode = args.Contains("-tray") ? Routines.StartUpModes.Tray : Routines.StartUpModes.Normal;
            Application.EnableVisualStyles();
            Application.ThreadException += (sender, e) =>
                Log.Write(Log.Modules.TaskEditor, Log.LogTypes.Error, "Unhandled error", string.Empty, e.Exception);
            Application.Run(new TaskEditor());
        }
    }
}
