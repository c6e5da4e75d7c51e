using System.Text.Json;

namespace FenriNor.Core;

/// <summary>
/// An account's mission catalog: one object whose property names are the missions' menu names, each
/// holding a MissionEntry (available, message, id), e.g. {"Thief":{"available":false,"message":"...","id":"..."}}.
/// </summary>
public sealed class MissionCatalog
{
    private readonly Dictionary<string, MissionEntry> entries;

    private MissionCatalog(Dictionary<string, MissionEntry> entries) => this.entries = entries;

    /// <summary>Refuses a document that is not an object or holds an entry that is not one.</summary>
    public static MissionCatalog Parse(JsonElement root) =>
        new(root.EnumerateObject().ToDictionary(mission => mission.Name, mission => mission.Value.ValueKind == JsonValueKind.Object
            ? mission.Value.Deserialize<MissionEntry>(ApiClient.Json)! : throw new InvalidDataException("Mission catalog entry " + mission.Name + " is malformed."), StringComparer.Ordinal));

    /// <summary>The entry under this exact menu name, or null.</summary>
    public MissionEntry? FindMenu(string name) => entries.GetValueOrDefault(name);

    /// <summary>Every entry by menu name.</summary>
    public IReadOnlyDictionary<string, MissionEntry> Entries => entries;
}
