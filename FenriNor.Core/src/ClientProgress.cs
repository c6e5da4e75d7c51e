/*
 * Turns a startup stage code into display text for rows that have no character. A detail different
 * from StringTable.V() wins outright, each known stage has its own string, and any other stage
 * gets a fallback.
 */
using App.Text;

namespace FenriNor.Core;

/// <summary>Shared vocabulary for startup milestones reported by any client.</summary>
public static class ClientProgress
{
    /// <summary>
    /// The guards are tried top to bottom using string ==, so matching is exact and case-sensitive,
    /// and a null stage falls through to the fallback.
    /// </summary>
    public static string Describe(string stage, string detail = "") =>
        detail != StringTable.V() ? detail : stage switch
        {
            _ when stage == StringTable.ai() => StringTable.Kx(),
            _ when stage == StringTable.Ku() => StringTable.KY(),
            _ when stage == StringTable.KV() => StringTable.Ky(),
            _ when stage == StringTable.KW() => StringTable.KZ(),
            _ when stage == StringTable.Kw() => StringTable.Kz(),
            _ when stage == StringTable.KX() => StringTable.kA(),
            _ when stage == StringTable.Kv() => StringTable.ka(),
            _ when stage == StringTable.KU() => StringTable.kB(),
            _ when stage == StringTable.js() => StringTable.kb(),
            _ => StringTable.kC(),
        };
}
