namespace Automation.Core.Shared.Enums
{
    /// <summary>How a task file is opened.</summary>
    public enum TaskOpenModes
    {
        Edit,
        Run
    }

    /// <summary>What a task password protects.</summary>
    public enum PasswordOptions
    {
        Open
    }
}
