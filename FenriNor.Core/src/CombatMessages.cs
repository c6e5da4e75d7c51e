/*
 * Turns cast-blocker codes into explanations. CharacterRow.Status calls it with
 * Snapshot.BlockReason once that reason is non-empty.
 */
using App.Text;

namespace FenriNor.Core;

/// <summary>Explanations for cast-blocker codes.</summary>
public static class CombatMessages
{
    /// <summary>
    /// Each guard compares the code with string equality, in order, and the first match wins. An
    /// unknown or null code yields the last, default string, so the raw code itself is never
    /// returned.
    /// </summary>
    public static string Describe(string code) => code switch
    {
        _ when code == StringTable.Ke() => StringTable.KM(),
        _ when code == StringTable.KF() => StringTable.Km(),
        _ when code == StringTable.Kf() => StringTable.KN(),
        _ when code == StringTable.KG() => StringTable.Kn(),
        _ when code == StringTable.Kg() => StringTable.KO(),
        _ when code == StringTable.Kh() => StringTable.Ko(),
        _ when code == StringTable.KJ() => StringTable.KP(),
        _ when code == StringTable.Kj() => StringTable.Kp(),
        _ when code == StringTable.Kk() => StringTable.KQ(),
        _ when code == StringTable.KH() => StringTable.Kq(),
        _ when code == StringTable.KL() => StringTable.KR(),
        _ when code == StringTable.KI() => StringTable.Kr(),
        _ when code == StringTable.KK() => StringTable.KS(),
        _ when code == StringTable.Kl() => StringTable.Ks(),
        _ when code == StringTable.Ki() => StringTable.KT(),
        _ => StringTable.Kt(),
    };
}
