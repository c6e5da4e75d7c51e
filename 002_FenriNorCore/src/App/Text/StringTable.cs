namespace App.Text;

internal partial class StringTable
{
    /// <summary>
    /// A null cache slot triggers a load, passing the same index as the slot read.
    /// </summary>
    public static string GetCachedString1731() {
      return cache[1731] ?? LoadString(1731, 37229, 53);
    }
    /// <summary>
    /// Entries sit back to back in the store: 37229 plus length 53 gives 37282, where the next
    /// entry starts.
    /// </summary>
    public static string GetCachedString1732() {
      return cache[1732] ?? LoadString(1732, 37282, 9);
    }

    public static string GetCachedString1733() {
      return cache[1733] ?? LoadString(1733, 37291, 4);
    }
    public static string GetCachedString1734() {
      return cache[1734] ?? LoadString(1734, 37295, 7);
    }

    public static string GetCachedString1735() {
      return cache[1735] ?? LoadString(1735, 37302, 52);
    }
    public static string GetCachedString1736() {
      return cache[1736] ?? LoadString(1736, 37354, 18);
    }
}
