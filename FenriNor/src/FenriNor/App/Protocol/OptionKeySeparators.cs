namespace FenriNor.App.Protocol;

/// <summary>Separators of the saved option keys.</summary>
internal static class OptionKeySeparators
{
    /// <summary>Joins a pet id and its name in the saved pet key.</summary>
    public const string Middot = "·";
}
