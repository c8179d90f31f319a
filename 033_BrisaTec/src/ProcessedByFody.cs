/// <summary>
/// Holds two constant strings and has no members that run code.
/// </summary>
class ProcessedByFody
{
    internal const string FodyVersion = "2.0.7";
    internal const string Costura = "0.0.0.0";
}
