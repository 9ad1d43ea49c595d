namespace Automation.Common
{
    public static class EnvironmentVariables
    {
        /// <summary>Extension of task files, without the dot.</summary>
        public const string EXT_TASKFILE = "task";
    }
}
