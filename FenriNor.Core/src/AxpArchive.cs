using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace FenriNor.Core;

/// <summary>Reader and rebuild-writer for the AXPK script archive.</summary>
/// <remarks>
/// Layout: a 0x160028-byte header followed by the payload. The header carries
/// a 32768-slot name index at 0x28 (two name hashes plus a high-bit mapped
/// block number per 12-byte slot), a directory of 12-byte block entries at
/// 0x60028 (offset, size, high-bit mapped flag), the payload start at 0x1C and
/// the payload size at 0x20. Blocks are padded to 256 bytes. Every member takes
/// the path rather than sharing an open stream.
/// </remarks>
public static class AxpArchive
{
    /// <summary>
    /// The block directory ends exactly where the smallest legal payload may start, so header and
    /// directory are read and written as one buffer.
    /// </summary>
    public const int HeaderSize = 0x160028;
    public const int HashStart = 0x28;
    public const int BlockStart = 0x60028;
    public const int Slots = 1 << 15;

    // The block directory fills the header from BlockStart to HeaderSize.
    private const int Blocks = (HeaderSize - BlockStart) / 12;

    // Blocks are named by a high-bit flag plus a slot index. Decimal 2147483648
    // is 0x8000_0000, which exceeds a signed int, so it is an explicit uint.
    private const uint MappedBit = 0x8000_0000u;

    /// <summary>
    /// Every header field is a little-endian 32-bit word at a byte offset.
    /// </summary>
    private static uint U32(byte[] b, int o) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(o, 4));
    private static void U32(byte[] b, int o, uint v) => BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(o, 4), v);

    private static byte[] Header(FileStream f)
    {
        var h = new byte[HeaderSize];
        f.Position = 0;
        f.ReadExactly(h);
        // The first four bytes must read AXPK before any other field is trusted.
        if (!h.AsSpan(0, 4).SequenceEqual("AXPK"u8))
            throw new InvalidDataException("FenriNor-operation: script archive is not AXPK");
        // Offset 28 holds the payload start and offset 20 the number of directory entries in use.
        var payloadStart = U32(h, 28);
        var count = U32(h, 20);
        // The payload must start after the header, fit inside the file, span whole 256-byte units
        // and match the stored payload size at offset 32. A file that fails any of these is
        // refused before its blocks are read.
        if (payloadStart < HeaderSize || payloadStart > f.Length || count > Blocks ||
            (f.Length - payloadStart) % 256 != 0 ||
            U32(h, 32) != f.Length - payloadStart) throw new InvalidDataException("FenriNor-operation: AXPK self-checks failed");
        return h;
    }

    // The index has 32768 slots; a name resolves to the one mapped slot that
    // carries both of its hashes.
    private static int Slot(byte[] h, uint hash1, uint hash2)
    {
        var found = -1;
        for (var i = 0; i < Slots; i++)
        {
            var slot = HashStart + i * 12;
            var mapped = U32(h, slot + 8);
            if ((mapped & MappedBit) == 0 || U32(h, slot) != hash1 || U32(h, slot + 4) != hash2) continue;
            // The index maps each name exactly once; a second slot is a malformed archive.
            if (found >= 0) throw new InvalidDataException("FenriNor-operation: script index contains duplicate entries");
            // The low 31 bits are the block number once the mapped bit is dropped.
            found = (int)mapped & 0x7FFFFFFF;
        }
        // A missing slot and a block number past the directory both mean the name cannot be read.
        if (found < 0 || found >= Blocks) throw new InvalidDataException("FenriNor-operation: script entry was not found");
        return found;
    }

    private static BlockEntry Block(byte[] h, int block, long fileLength)
    {
        var o = BlockStart + block * 12;
        var b = new BlockEntry(U32(h, o), U32(h, o + 4), block, U32(h, o + 8));
        // A block must be flagged mapped, name a region inside the file, and
        // sit beyond the header. Refusing a malformed one keeps the rebuild
        // below from ever writing a script the game cannot read.
        if ((b.Flags & MappedBit) == 0 || b.Offset < U32(h, 28) || (ulong)b.Offset + b.Size > (ulong)fileLength)
            throw new InvalidDataException("FenriNor-operation: script block is invalid");
        return b;
    }

    /// <summary>
    /// Exactly size bytes are read from offset, so a file shorter than the block throws instead of
    /// digesting part of it. Lowercase hex matches the form of the stored digests.
    /// </summary>
    private static string Sha(FileStream f, uint offset, uint size)
    {
        f.Position = offset;
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buffer = new byte[65536];
        long left = size;
        while (left > 0)
        {
            var n = f.Read(buffer, 0, (int)Math.Min(left, buffer.Length));
            if (n == 0) throw new EndOfStreamException();
            hash.AppendData(buffer, 0, n);
            left -= n;
        }
        return Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
    }

    /// <summary>
    /// Results are keyed by script name and share one read stream. Each script must resolve to
    /// exactly one valid block, or the call throws.
    /// </summary>
    public static Dictionary<string, string> ScriptHashes(string archive, IEnumerable<ClientScript> scripts)
    {
        using var f = new FileStream(archive, FileMode.Open, FileAccess.Read, FileShare.Read);
        var h = Header(f);
        var hashes = new Dictionary<string, string>();
        foreach (var script in scripts)
        {
            var b = Block(h, Slot(h, script.Hash1, script.Hash2), f.Length);
            hashes[script.Name] = Sha(f, b.Offset, b.Size);
        }
        return hashes;
    }

    // Blocks are laid out again in their original order, each padded to 256
    // bytes, while every unowned block keeps its bytes.
    public static void Rebuild(string source, string destination,
        IReadOnlyList<ClientScript> scripts, Func<string, byte[]> payload)
    {
        using var f = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
        var h = Header(f);
        // Edits go to a copy so the original name index is still at hand for the comparison after
        // writing.
        var next = (byte[])h.Clone();
        var payloadStart = U32(h, 28);
        var replaced = new Dictionary<int, byte[]>();
        // Decode and digest run for the whole batch before the destination is opened,
        // so a bad job leaves no file at all. TryAdd rather than the indexer so a
        // duplicated job can never replace a checked payload with the last one read.
        foreach (var script in scripts)
        {
            var slot = Slot(h, script.Hash1, script.Hash2);
            var original = Block(h, slot, f.Length);
            // The shipped bytes must match before a replacement is accepted, so an entry that
            // differs from its known digest is refused.
            if (Sha(f, original.Offset, original.Size) != script.BeforeSha256)
                throw new InvalidDataException("FenriNor-operation: a replaceable script was not at its known digest: " + script.Name);
            var body = payload(script.Payload);
            if (Convert.ToHexString(SHA256.HashData(body)).ToLowerInvariant() != script.AfterSha256)
                throw new InvalidDataException("FenriNor-operation: replacement payload digest is invalid");
            if (!replaced.TryAdd(slot, body))
                throw new InvalidDataException("FenriNor-operation: duplicate script job");
        }
        // Only mapped entries below the in-use count are carried over. Unmapped entries keep their
        // old words in the copied header.
        var blocks = new List<BlockEntry>();
        for (var i = 0; i < (int)U32(h, 20); i++)
            if ((U32(h, BlockStart + i * 12 + 8) & MappedBit) != 0)
                blocks.Add(Block(h, i, f.Length));
        // Offset order keeps blocks in their original sequence. Size and then index break ties, so
        // the order is fixed for any input.
        blocks = [.. blocks.OrderBy(static b => b.Offset).ThenBy(static b => b.Size).ThenBy(static b => b.Index)];
        var hashes = new Dictionary<int, string>();
        // CreateNew refuses to overwrite an existing destination.
        using (var o = new FileStream(destination, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
        {
            // The header region is reserved first and written last, once every new offset is
            // known.
            o.SetLength(payloadStart);
            long cursor = payloadStart;
            var copy = new byte[65536];
            foreach (var entry in blocks)
            {
                o.Position = cursor;
                uint length;
                if (replaced.TryGetValue(entry.Index, out var body))
                {
                    o.Write(body);
                    length = (uint)body.Length;
                    hashes[entry.Index] = Convert.ToHexString(SHA256.HashData(body)).ToLowerInvariant();
                }
                else
                {
                    // Unowned blocks keep their bytes, only the offset moves — digest
                    // them on the way past for the check below.
                    f.Position = entry.Offset;
                    using var copier = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                    long left = entry.Size;
                    while (left > 0)
                    {
                        var n = f.Read(copy, 0, (int)Math.Min(left, copy.Length));
                        if (n == 0) throw new EndOfStreamException();
                        o.Write(copy, 0, n);
                        copier.AppendData(copy, 0, n);
                        left -= n;
                    }
                    length = entry.Size;
                    hashes[entry.Index] = Convert.ToHexString(copier.GetHashAndReset()).ToLowerInvariant();
                }
                // The next cursor must still fit the 32-bit offset field.
                if (cursor + length >= uint.MaxValue) throw new InvalidDataException("FenriNor-operation: script archive is too large");
                U32(next, BlockStart + entry.Index * 12, (uint)cursor);
                U32(next, BlockStart + entry.Index * 12 + 4, length);
                cursor += length;
                // Padding counts from the payload start, not from zero. With payload start P, a
                // 300-byte block ending at P+300 is padded by 212 to P+512.
                cursor += (256 - (cursor - payloadStart) % 256) % 256;
            }
            o.SetLength(cursor);
            // Offset 32 receives the new payload size, which the self-check compares with file
            // length minus payload start.
            U32(next, 32, (uint)(cursor - payloadStart));
            o.Position = 0;
            o.Write(next);
            // This flushes to disk so the reopened check stream reads the written bytes.
            o.Flush(true);
        }
        // Verify against a reopened stream rather than the write handle: the name
        // index must carry through unchanged, every block must rest at its own
        // digest, and no dead space may remain.
        using var check = new FileStream(destination, FileMode.Open, FileAccess.Read, FileShare.Read);
        var completed = Header(check);
        // Offsets 0x28 up to 0x60028 are the name index. Only the block directory and the payload
        // size may differ.
        if (!completed.AsSpan(HashStart, BlockStart - HashStart).SequenceEqual(h.AsSpan(HashStart, BlockStart - HashStart)))
            throw new InvalidDataException("FenriNor-operation: completed archive header changed");
        foreach (var entry in blocks)
        {
            var b = Block(completed, entry.Index, check.Length);
            if (Sha(check, b.Offset, b.Size) != hashes[entry.Index])
                throw new InvalidDataException("FenriNor-operation: completed script digest is invalid");
        }
        // A packed rebuild must leave the file exactly as long as the size ReclaimableBytes
        // computes.
        if (ReclaimableBytes(destination) != 0) throw new InvalidDataException("FenriNor-operation: buffered rebuild left compressed dead space");
    }

    // Names are hashed twice, with different rows of the mixing table; a slot
    // must match both hashes.
    private static readonly Lazy<uint[]> NameTables = new(MakeNameTables);

    /// <summary>
    /// Type picks one 256-word row of the table, and ReadNamed uses types 1 and 2 for a slot's two
    /// hashes. Only printable ASCII is accepted, so every character indexes inside its row. Names
    /// are lowercased, so lookups ignore case.
    /// </summary>
    public static uint NameHash(string name, int type)
    {
        if (type is < 1 or > 3 || name.Any(c => c is < ' ' or > '~'))
            throw new ArgumentException("Invalid protected name type or character");
        if (name.Length == 0) return 0x7FED7FED;
        uint a = 0x7FED7FED, b = 0xEEEEEEEE;
        var tables = NameTables.Value;
        foreach (var ch in name.ToLowerInvariant())
        {
            a += b; b *= 33; b += ch;
            a ^= tables[(type << 8) + ch];
            b += a + 3;
        }
        return a;
    }

    private static uint[] MakeNameTables()
    {
        // Four rows of 256 words are filled column by column. Each word takes its high half from
        // one generator step and its low half from the next.
        var t = new uint[1024]; uint l = 1048577;
        for (var i = 0; i < 256; i++)
            for (var j = 0; j < 4; j++)
            {
                l = (l * 125 + 3) % 2796203;
                var h = (l & 65535u) << 16;
                l = (l * 125 + 3) % 2796203;
                t[j * 256 + i] = h | (l & 65535);
            }
        return t;
    }

    /// <summary>
    /// Reads a named entry while other handles may still write the archive.
    /// Returns null when the name is not in the index.
    /// </summary>
    public static byte[]? ReadNamed(string archive, string name, long maxSize)
    {
        var low = NameHash(name, 1);
        var high = NameHash(name, 2);
        // ReadWrite sharing lets a writer keep the file open. The full-header self-checks are
        // skipped, and only the name index is read up front.
        using var f = new FileStream(archive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var header = new byte[BlockStart];
        f.ReadExactly(header);
        if (!header.AsSpan(0, 4).SequenceEqual("AXPK"u8)) throw new InvalidDataException("FenriNor-operation: script archive is not AXPK");
        // The first matching slot is the one returned.
        for (var i = 0; i < Slots; i++)
        {
            var o = HashStart + i * 12;
            var mapped = U32(header, o + 8);
            if ((mapped & MappedBit) == 0 || U32(header, o) != low || U32(header, o + 4) != high) continue;
            var block = mapped & 0x7fffffffu;
            if (block >= Blocks) throw new InvalidDataException("FenriNor-operation: script block is invalid");
            var descriptor = new byte[12];
            // The directory entry is read from the file, since only the name index was buffered.
            f.Position = BlockStart + block * 12u;
            f.ReadExactly(descriptor);
            var offset = U32(descriptor, 0);
            var size = U32(descriptor, 4);
            // The size cap is checked before allocating, so maxSize bounds the buffer.
            if (offset < HeaderSize || size > maxSize || (long)offset + size > f.Length) throw new InvalidDataException("FenriNor-operation: script block is invalid");
            var value = new byte[size];
            f.Position = offset;
            f.ReadExactly(value);
            return value;
        }
        return null;
    }

    public static long ReclaimableBytes(string archive)
    {
        using var f = new FileStream(archive, FileMode.Open, FileAccess.Read, FileShare.Read);
        var h = Header(f);
        // This starts at the payload start and adds each mapped block with the same 256-byte
        // padding Rebuild uses. For payload start P and blocks of 300 and 10 bytes, the packed end
        // is P+768, so a file of length P+1024 reports 256.
        var live = (long)U32(h, 28);
        var payloadStart = live;
        for (var i = 0; i < (int)U32(h, 20); i++)
        {
            if ((U32(h, BlockStart + i * 12 + 8) & MappedBit) == 0) continue;
            live += Block(h, i, f.Length).Size;
            live += (256 - (live - payloadStart) % 256) % 256;
        }
        return f.Length - live;
    }

    private record BlockEntry(uint Offset, uint Size, int Index, uint Flags);
}
