namespace FenriNor.Core;

public static class RosterOrder
{
    /// <summary>
    /// Saved order is kept for names still live, then new live names follow. Saved [b, x, a] with
    /// live [a, b, c] gives [b, a, c].
    /// </summary>
    public static string[] Merge(
        IEnumerable<string> saved,
        IEnumerable<string> live) =>
        live.Distinct(StringComparer.Ordinal).ToArray() is var current &&
        current.ToHashSet(StringComparer.Ordinal) is var names
            ? saved.Where(names.Contains)
                .Concat(current).Distinct(StringComparer.Ordinal).ToArray()
            : [];

    /// <summary>Move the selected rows as one block to the target position
    /// while preserving every unselected row.</summary>
    public static string[] Move(
        IEnumerable<string> order,
        IEnumerable<string> selected,
        string target,
        bool after)
    {
        var names = order.Distinct(StringComparer.Ordinal).ToArray();
        var moved = selected.ToHashSet(StringComparer.Ordinal);
        // An absent or selected target leaves the order unchanged.
        if (!Array.Exists(names, name => name == target) ||
            moved.Contains(target)) return names;
        // The block keeps its current order, not the selection's.
        var block = names.Where(moved.Contains).ToArray();
        if (block.Length == 0) return names;
        var remaining = names.Where(name => !moved.Contains(name)).ToList();
        var at = remaining.IndexOf(target) + (after ? 1 : 0);
        remaining.InsertRange(at, block);
        return remaining.ToArray();
    }
}
