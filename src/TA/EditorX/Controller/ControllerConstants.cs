namespace TA.EditorX.Controller
{
    public static class ControllerConstants
    {
        public const string SwitchingErrorMessage =
            "The expert view holds text that is not a valid task. Correct it before you switch, close or save.";
        public const string DontAllowedWhileInBotAgent = "The editor cannot be closed while a task is being debugged.";
    }

    /// <summary>What changed in the task the viewer shows.</summary>
    public enum TaskActions
    {
        None,
        CommandAdded,
        CommandEdited,
        CommandDeleted,
        CommandMoved
    }
}
