namespace FenriNor.Core;

/// <summary>
/// One client's game state as read through the bridge. The parameter order is the one
/// CharacterRow.Pending builds. Version, Protocol, Extra1, Extra2, Marker, Note1, Note2 and
/// Extra3 are read nowhere in this source; their names and types are placeholders.
/// </summary>
public sealed record GameSnapshot(
    int Version, int Pid, string Guid, string Name, int Level, int ClassId,
    double Hp, double MaxHp, double Mp, double MaxMp, int Scene, double X, double Z,
    bool Running, string State, string PlayStatus, string BlockReason,
    List<PotionChoice> HpPotions, List<PotionChoice> MpPotions, List<SkillChoice> Skills, List<PetChoice>? Pets,
    string Account, string? RawNameHex, string AckId, string AckStatus, string Error,
    bool Ready, int Protocol, BridgeObservation? Bridge, object? Extra1, object? Extra2,
    int StopSequence, int Marker, string Note1, string Note2, object? Extra3);
