namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// One row of a result table; a row that sets no Passed counts as passed.
    /// </summary>
    public class TaskItem
    {
        public string Name { get; set; }

        public bool Passed { get; set; } = true;

        public string Value { get; set; }
    }
}
