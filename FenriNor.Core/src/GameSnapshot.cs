namespace FenriNor.Core;

/// <summary>
/// One client's game state as read through the bridge, in the parameter order CharacterRow.Pending builds.
/// </summary>
public sealed record GameSnapshot(
    int Version, int Pid, string Guid, string Name, int Level, int ClassId,
    double Hp, double MaxHp, double Mp, double MaxMp, int Scene, double X, double Z,
    bool Running, string State, string PlayStatus, string BlockReason,
    List<PotionChoice> HpPotions, List<PotionChoice> MpPotions, List<SkillChoice> Skills, List<PetChoice>? Pets,
    string Account, string? RawNameHex, string AckId, string AckStatus, string Error,
    bool Ready, int Protocol, BridgeObservation? Bridge, object? Extra1, object? Extra2,
    int StopSequence, int Marker, string Note1, string Note2, object? Extra3);
