/*
 * Describes one requested game operation as an operation code, four numeric fields and a
 * hexadecimal key, and names the bridge capability it needs. The factory methods fill these
 * fields, scaling map coordinates to rounded thousandths and hex-encoding text arguments;
 * BridgeRequest.Create then checks the capability and field ranges before serializing.
 */
namespace FenriNor.Core;

public sealed record BridgeAction(BridgeOperation Operation, long Primary = 0, long Secondary = 0, long Tertiary = 0, long Quaternary = 0, string Key = "0")
{
    /// <summary>
    /// Cast depends on Quaternary: 3 needs TeamCast and any other value needs Cast. Summon and
    /// Recall share Teleport, OpenBox and Loot share Loot, and unlisted operations fall to
    /// Optional.
    /// </summary>
    public string Capability => this.Operation switch
    {
        BridgeOperation.Assist => BridgeCapability.Assist,
        BridgeOperation.NpcTalk => BridgeCapability.NpcTalk,
        BridgeOperation.WorldChat => BridgeCapability.WorldChat,
        BridgeOperation.TeamFollow => BridgeCapability.TeamFollow,
        BridgeOperation.Graphics => BridgeCapability.Graphics,
        BridgeOperation.PkMode => BridgeCapability.PkMode,
        BridgeOperation.TeamAnswer => BridgeCapability.TeamAnswer,
        BridgeOperation.Gem => BridgeCapability.Gem,
        BridgeOperation.SortBag => BridgeCapability.SortBag,
        BridgeOperation.LevelUp => BridgeCapability.LevelUp,
        BridgeOperation.PetSkill => BridgeCapability.PetSkill,
        BridgeOperation.BasicAttack => BridgeCapability.BasicAttack,
        BridgeOperation.DestroyItem => BridgeCapability.DestroyItem,
        BridgeOperation.MobTemplates => BridgeCapability.MobTemplates,
        BridgeOperation.EventChest => BridgeCapability.EventChest,
        BridgeOperation.BagNames => BridgeCapability.BagNames,
        BridgeOperation.Friend => BridgeCapability.Friend,
        BridgeOperation.BeadMark => BridgeCapability.BeadMark,
        BridgeOperation.Quit => BridgeCapability.Quit,
        BridgeOperation.CastGround => BridgeCapability.CastGround,
        BridgeOperation.TeamInvite => BridgeCapability.TeamInvite,
        BridgeOperation.Cast => this.Quaternary == 3 ? BridgeCapability.TeamCast : BridgeCapability.Cast,
        BridgeOperation.Move => BridgeCapability.Move,
        BridgeOperation.UseItem => BridgeCapability.UseItem,
        BridgeOperation.Summon or BridgeOperation.Recall => BridgeCapability.Teleport,
        BridgeOperation.OpenBox or BridgeOperation.Loot => BridgeCapability.Loot,
        BridgeOperation.FreeRevive => BridgeCapability.FreeRevive,
        BridgeOperation.Repair => BridgeCapability.Repair,
        BridgeOperation.Dialog => BridgeCapability.Dialog,
        BridgeOperation.Subscribe => BridgeCapability.Om,
        _ => BridgeCapability.Optional,
    };
    /// <summary>
    /// The key is the lowercase hex of the ASCII comma-joined arguments, so Gem(2, 5, 12) joins
    /// "5,12" and encodes it as "352c3132", with kind 2 in Primary.
    /// </summary>
    public static BridgeAction Gem(int kind, params int[] arguments) => new(BridgeOperation.Gem, kind, 0, 0, 0, Convert.ToHexString(System.Text.Encoding.ASCII.GetBytes(string.Join(",", arguments))).ToLowerInvariant());
    /// <summary>
    /// Hex-encodes the invariant-culture decimal text of a number, so 7 becomes "37".
    /// </summary>
    private static string ToHexText(int c) => Convert.ToHexString(System.Text.Encoding.ASCII.GetBytes(c.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToLowerInvariant();
    public static BridgeAction PetPress(int skill, int group) => new(BridgeOperation.PetSkill, skill, 0, 0, 0, group >= 0 ? ToHexText(group) : BridgeActionKey.Empty);
    /// <summary>
    /// Secondary 1 marks the ground-targeted form, and x 12.3456 becomes 12346. The checked casts
    /// throw OverflowException instead of wrapping, and negative coordinates build here but Create
    /// rejects them.
    /// </summary>
    public static BridgeAction PetGround(int skill, int group, double x, double z) => new(BridgeOperation.PetSkill, skill, 1, checked((long)Math.Round(x * 1000)), checked((long)Math.Round(z * 1000)), group >= 0 ? ToHexText(group) : BridgeActionKey.Empty);
    public static BridgeAction Ground(int skill, double x, double z) => new(BridgeOperation.CastGround, skill, 0, (long)Math.Round(x * 1000), (long)Math.Round(z * 1000), BridgeActionKey.Empty);
    public static BridgeAction MarkBead(BridgeItem item) => new(BridgeOperation.BeadMark, item.Slot, item.Id, 0, 0, item.Key);
    public static BridgeAction Use(BridgeItem item) => new(BridgeOperation.UseItem, item.Slot, item.Id, item.Count, 0, item.Key);
    /// <summary>
    /// The checked block also covers the casts inside it, so coordinates beyond the long range
    /// throw. The scene goes in Tertiary.
    /// </summary>
    public static BridgeAction Move(double x, double z, int scene) => checked(new BridgeAction(BridgeOperation.Move, (long)Math.Round(x * 1000), (long)Math.Round(z * 1000), scene, 0, BridgeActionKey.Empty));
}
