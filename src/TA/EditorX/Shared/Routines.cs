namespace TA.EditorX.Shared
{
    /// <summary>The editor's name for the common routines (Shared.Routines.StartUpMode).</summary>
    public class Routines : Automation.Common.Routines
    {
    }
}
