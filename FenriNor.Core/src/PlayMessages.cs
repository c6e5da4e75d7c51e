/*
 * Translates a code into its message text by comparing it against a fixed series of StringTable
 * entries and returning the paired entry. A fallback entry is returned when nothing matches. Both
 * codes and messages come from StringTable, so the mapping itself holds no literal text.
 */
using App.Text;

namespace FenriNor.Core;

/// <summary>
/// Stateless holder for the single lookup: callers pass a code and receive one string.
/// </summary>
public static class PlayMessages
{
    /// <summary>
    /// Arms are tried top to bottom, and the first guard whose table value equals the code wins. If
    /// two accessors returned the same code, the later arm would never be reached. Matching uses
    /// string ==, which is ordinal and case-sensitive, so a code differing only in letter case
    /// falls through to StringTable.Lo(). A miss costs one comparison per arm before the fallback.
    /// A null code also reaches the fallback unless some accessor returns null.
    /// </summary>
    public static string Describe(string code) => code switch
    {
        _ when code == StringTable.Fn() => StringTable.kG(),
        _ when code == StringTable.HO() => StringTable.kg(),
        _ when code == StringTable.kc() => StringTable.kH(),
        _ when code == StringTable.kD() => StringTable.kh(),
        _ when code == StringTable.kd() => StringTable.kI(),
        _ when code == StringTable.kE() => StringTable.ki(),
        _ when code == StringTable.ke() => StringTable.kJ(),
        _ when code == StringTable.hF() => StringTable.kj(),
        _ when code == StringTable.Hv() => StringTable.kK(),
        _ when code == StringTable.hf() => StringTable.kk(),
        _ when code == StringTable.he() => StringTable.kL(),
        _ when code == StringTable.HW() => StringTable.kl(),
        _ when code == StringTable.Hy() => StringTable.kM(),
        _ when code == StringTable.HU() => StringTable.km(),
        _ when code == StringTable.fT() => StringTable.kN(),
        _ when code == StringTable.Hs() => StringTable.kn(),
        _ when code == StringTable.HS() => StringTable.kO(),
        _ when code == StringTable.Ho() => StringTable.ko(),
        _ when code == StringTable.FR() => StringTable.kP(),
        _ when code == StringTable.FY() => StringTable.kp(),
        _ when code == StringTable.FZ() => StringTable.kQ(),
        _ when code == StringTable.Fz() => StringTable.kq(),
        _ when code == StringTable.fa() => StringTable.kR(),
        _ when code == StringTable.fb() => StringTable.kr(),
        _ when code == StringTable.Ft() => StringTable.kS(),
        _ when code == StringTable.fi() => StringTable.ks(),
        _ when code == StringTable.fc() => StringTable.kT(),
        _ when code == StringTable.fM() => StringTable.kt(),
        _ when code == StringTable.fn() => StringTable.kU(),
        _ when code == StringTable.fd() => StringTable.ku(),
        _ when code == StringTable.fB() => StringTable.kV(),
        _ when code == StringTable.FU() => StringTable.kv(),
        _ when code == StringTable.fq() => StringTable.kW(),
        _ when code == StringTable.Fp() => StringTable.kw(),
        _ when code == StringTable.HX() => StringTable.kX(),
        _ when code == StringTable.Hz() => StringTable.kx(),
        _ when code == StringTable.hA() => StringTable.kY(),
        _ when code == StringTable.HZ() => StringTable.ky(),
        _ when code == StringTable.hD() => StringTable.kZ(),
        _ when code == StringTable.HP() => StringTable.kz(),
        _ when code == StringTable.hm() => StringTable.LA(),
        _ when code == StringTable.hO() => StringTable.La(),
        _ when code == StringTable.hM() => StringTable.LB(),
        _ when code == StringTable.kf() => StringTable.Lb(),
        _ when code == StringTable.kF() => StringTable.LC(),
        _ when code == StringTable.hS() => StringTable.Lc(),
        _ when code == StringTable.hq() => StringTable.LD(),
        _ when code == StringTable.hQ() => StringTable.Ld(),
        _ when code == StringTable.hr() => StringTable.LE(),
        _ when code == StringTable.hp() => StringTable.Le(),
        _ when code == StringTable.fw() => StringTable.LF(),
        _ when code == StringTable.ht() => StringTable.Lf(),
        _ when code == StringTable.hX() => StringTable.LG(),
        _ when code == StringTable.hw() => StringTable.Lg(),
        _ when code == StringTable.hy() => StringTable.LH(),
        _ when code == StringTable.hz() => StringTable.Lh(),
        _ when code == StringTable.IA() => StringTable.LI(),
        _ when code == StringTable.hY() => StringTable.Li(),
        _ when code == StringTable.hW() => StringTable.LJ(),
        _ when code == StringTable.HQ() => StringTable.Lj(),
        _ when code == StringTable.KI() => StringTable.Kr(),
        _ when code == StringTable.Hu() => StringTable.LK(),
        _ when code == StringTable.hb() => StringTable.Lk(),
        _ when code == StringTable.Hx() => StringTable.LL(),
        _ when code == StringTable.hk() => StringTable.Ll(),
        _ when code == StringTable.ha() => StringTable.LM(),
        _ when code == StringTable.hB() => StringTable.Lm(),
        _ when code == StringTable.Hq() => StringTable.LN(),
        _ when code == StringTable.HR() => StringTable.Ln(),
        _ when code == StringTable.Hr() => StringTable.LO(),
        _ => StringTable.Lo()
    };
}
