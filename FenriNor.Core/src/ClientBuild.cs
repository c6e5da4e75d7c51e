/*
 * Holds a process-wide, settable client version string and sequence number as static state.
 */
using App.Text;

namespace FenriNor.Core;

public static class ClientBuild
{
    private static string version = StringTable.EI();

    public static string Version
    {
        get => version;
        set => version = value;
    }

    public static int Sequence { get; set; }
}
