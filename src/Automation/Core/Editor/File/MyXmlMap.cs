using System.Collections.Generic;
using System.IO;
using Automation.Common;

namespace Automation.Core.Editor.File
{
    /// <summary>The task files of the Tasks folder under the application path.</summary>
    public static class MyXmlMap
    {
        /// <summary>Task image index in the icon list.</summary>
        public const int TaskImageIndex = 31;

        /// <summary>Names (without extension) of the task files whose name contains the filter.</summary>
        public static Dictionary<string, int> GetNewCollection(string filter)
        {
            var tasks = new Dictionary<string, int>();
            var folder = Path.Combine(Routines.GetApplicationPath(), "Tasks");
            if (!Directory.Exists(folder)) return tasks;
            foreach (var file in Directory.GetFiles(folder, "*." + EnvironmentVariables.EXT_TASKFILE, SearchOption.AllDirectories))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (name.Contains(filter)) tasks[name] = TaskImageIndex;
            }
            return tasks;
        }
    }
}
