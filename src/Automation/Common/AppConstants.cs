using Automation.Common.Configuration;

namespace Automation.Common
{
    /// <summary>Texts and values of the editor.</summary>
    public static class AppConstants
    {
        public static class Commons
        {
            /// <summary>Ends the tab text of a task with unsaved changes.</summary>
            public const string UnSavedIndicator = "*";
        }

        public const string ApplicationVersion = "1.0";

        /// <summary>Title of the editor's windows and messages; ApplyCertificateState refreshes it.</summary>
        public static string ElveRoTitle = Routines.GetProductTitle();
        public static string title_MsgboxElveRo = Routines.GetProductTitle();

        public static string WebsiteUrl = ProductConfiguration.GetValue(ProductComponents.Editor, "Links", "Website",
            string.Empty);
        public static string ComplianceDisclosure = ProductConfiguration.GetValue(ProductComponents.Editor, "Links",
            "Documentation", string.Empty);

        /// <summary>Text of a new task's tab: seven characters, then the number GetNextTabIndex reads.</summary>
        public const string editor_TaskName = "Task - {0}";

        /// <summary>Four-character prefixes of the command catalogue's node names.</summary>
        public const string commandID_Code = "cmd_";
        /// <summary>Name (lower case) of the catalogue node whose children are numbered variants.</summary>
        public const string commandID_Group = "cmd_variable";
        public const string nettCmdID_Empty = "";

        public const string ShowNotificationVar = "Show Result";
        public const string HideNotificationVar = "Hide Result";
        public const string EnableInspectAll = "Enable Inspect All";
        public const string DisableInspectAll = "Disable Inspect All";
        /// <summary>The debug link's text while the debug view is on.</summary>
        public const string TextWithOutShortCut = "Hide Command Description";

        // Results of loading and saving a task; the lower-case ones are compared with lower-cased text.
        public const string result_WrongTask = "wrong task file";
        public const string result_Unrecognized = "unrecognized task file";
        public const string result_FileinUse = "File in use";
        public const string result_CorruptFile = "Corrupt file";

        public const string msg_WrongTaskFiles = "The file is not a task of this editor.";
        public const string msg_CorruptedTaskFile = "The task file is corrupted and cannot be opened.";
        public const string msg_TaskNotFromApplicationPath = "Only tasks under the application folder can be opened ({0}).";
        public const string msg_Common_Errorcaption = "Error";
        public const string msg_WrongPassword = "The password is not correct.";
        public const string msg_TaskFileReadOnly = "The file {0} is read-only; the task was not saved.";
        public const string msg_TaskNotSaved = "The task was not saved.";

        public const string exception_ActiveTabIndexChangedHeader = "Unable to change the view";
        public const string exception_AddingCommand = "Unable to add the command";
        public const string exception_AddingCommandfromMouseClickHeader = "Unable to add the command from the tree";
        public const string exception_CheckingOpenedTaskHeader = "Unable to check the opened tasks";
        public const string exception_CheckingUnsavedTask = "Unable to check the unsaved tasks";
        public const string exception_CreatingNewTask = "Unable to open the task";
        public const string exception_CreatingNewTaskTabHeader = "Unable to create the task tab";
        public const string exception_DraggingCommand = "Unable to drag the command";
        public const string exception_ResizingMainForm = "Unable to resize the editor";
        public const string exception_RunFromStepheading = "Unable to run from the step";
        public const string exception_SavingTaskCompleted = "Unable to save the task";
        public const string exception_SortingTree = "Unable to sort the command tree";
        public const string exception_UpdatingXMLTree = "Unable to update the task";
    }
}
