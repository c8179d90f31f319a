namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// One diagnostic check: its name (used by /Task), its category (used by /Category) and the run that returns its
    /// results.
    /// </summary>
    public interface ITask
    {
        string Name { get; }

        Category TaskCategory { get; }

        TaskGroup ExecuteCheck();
    }
}
