namespace Automation.Common.Misc
{
    /// <summary>Log texts of the editor's errors.</summary>
    public static class AppError
    {
        public const string Err_EditTask_Certificate = "Unable to apply the certificate settings";
        public const string Err_EditTask_Check_BreakPoint = "Unable to check hooks and snap points";
        public const string Err_EditTask_CustomActionContent_Give = "Unable to show the drag label";
        public const string Err_EditTask_Debug = "Unable to start the player";
        public const string Err_EditTask_Redo = "Unable to redo";
        public const string Err_EditTask_Save = "Unable to save the task";
        public const string Err_EditTask_Select_CurrentTask = "Unable to select the running task";
        public const string Err_EditTask_ShowingVar = "Unable to clear the breakpoints";
        public const string Err_EditTask_Stop_DebugComponent = "Unable to stop the debug server";
        public const string Err_EditTask_Stop_DebugPlay = "Unable to stop the player";
        public const string Err_EditTask_Undo = "Unable to undo";
        public const string Err_EditTask_Update_Command_Debug = "Unable to update the debug line";
        public const string Err_EditTask_Update_LineUI = "Unable to show the debug line";
        public const string Err_EditTask_Updating_Stop = "Unable to end the debug session";
        public const string Error_EditTask_TotalTab = "Unable to close the tabs";
    }
}
