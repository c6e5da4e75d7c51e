/*
 * Converts game text between .NET strings and lowercase hex of a one-byte-per-character encoding.
 * In that encoding, bytes listed in a fixed table stand for accented letters, and other bytes from
 * 32 to 255 stand for the character with the same code. EncodeHex and DecodeHex are inverses for
 * text EncodeHex accepts. The two records carry per-process window and memory state.
 */
using System.Text;

namespace FenriNor.Core;

public static class GameText
{
    /// <summary>
    /// Each key is taken by one letter, so a character whose own code equals a key cannot be
    /// written as that byte.
    /// </summary>
    private static readonly Dictionary<byte, char> VietnameseTable = new()
    {
        [0x80] = 'Ạ', [0x81] = 'Ự', [0x82] = 'Ằ', [0x83] = 'Ẵ', [0x84] = 'Ầ', [0x85] = 'Â', [0x86] = 'Ấ', [0x87] = 'Ẫ',
        [0x88] = 'Ẽ', [0x89] = 'Ẹ', [0x8A] = 'Ế', [0x8B] = 'Ề', [0x8C] = 'Ể', [0x8D] = 'Ậ', [0x8E] = 'Ễ', [0x8F] = 'Ệ',
        [0x90] = 'Ợ', [0x91] = 'Ồ', [0x92] = 'Ố', [0x93] = 'Ổ', [0x94] = 'Ở', [0x95] = 'Ơ', [0x96] = 'Ộ', [0x97] = 'Ờ',
        [0x98] = 'Ị', [0x99] = 'Ỏ', [0x9A] = 'Ọ', [0x9B] = 'Ỉ', [0x9C] = 'Ủ', [0x9D] = 'Ỡ', [0x9E] = 'Ũ', [0x9F] = 'Ỳ',
        [0xA1] = 'ắ', [0xA2] = 'ằ', [0xA3] = 'ặ', [0xA4] = 'ấ', [0xA5] = 'ầ', [0xA6] = 'ẩ', [0xA7] = 'ậ', [0xA8] = 'ẽ',
        [0xA9] = 'ẹ', [0xAA] = 'ế', [0xAB] = 'ề', [0xAC] = 'ể', [0xAD] = 'ễ', [0xAE] = 'ệ', [0xAF] = 'ố', [0xB0] = 'ồ',
        [0xB1] = 'ổ', [0xB2] = 'ỗ', [0xB3] = 'Ớ', [0xB4] = 'Ỗ', [0xB5] = 'ộ', [0xB6] = 'ờ', [0xB7] = 'ở', [0xB8] = 'ị',
        [0xB9] = 'Ữ', [0xBA] = 'Ừ', [0xBB] = 'Ư', [0xBC] = 'Ứ', [0xBD] = 'ơ', [0xBE] = 'ớ', [0xBF] = 'Ụ', [0xC2] = 'Ặ',
        [0xC4] = 'Ả', [0xC5] = 'Ă', [0xC6] = 'ẳ', [0xC7] = 'ẵ', [0xCB] = 'Ẻ', [0xCE] = 'Ĩ', [0xCF] = 'ỳ', [0xD0] = 'Đ',
        [0xD1] = 'ứ', [0xD5] = 'ạ', [0xD6] = 'ỷ', [0xD7] = 'ừ', [0xD8] = 'ử', [0xDB] = 'ỹ', [0xDC] = 'ỵ', [0xDE] = 'ỡ',
        [0xDF] = 'ư', [0xE4] = 'ả', [0xE5] = 'ă', [0xE6] = 'ữ', [0xE7] = 'ẫ', [0xEB] = 'ẻ', [0xEE] = 'ĩ', [0xEF] = 'ỉ',
        [0xF0] = 'đ', [0xF1] = 'ự', [0xF6] = 'ỏ', [0xF7] = 'ọ', [0xF8] = 'ụ', [0xFB] = 'ũ', [0xFC] = 'ủ', [0xFE] = 'ợ',
        [0xFF] = 'Ử'
    };

    public static string EncodeHex(string value)
    {
        var bytes = new List<byte>();
        var normalized = value.Normalize(NormalizationForm.FormC);
        foreach (var ch in normalized)
        {
            // This is a linear scan of the values for every character. No key is zero, so a
            // default pair with Key 0 means no match. Example: 'Â' (U+00C2) is found as the value
            // of 0x85 and becomes byte 85.
            var encodedPair = VietnameseTable.FirstOrDefault(pair => pair.Value == ch);
            if (encodedPair.Key != 0)
            {
                bytes.Add(encodedPair.Key);
                continue;
            }
            // 'é' (U+00E9) passes because E9 is not a key. 'Ä' (U+00C4) is rejected because C4
            // already belongs to a table letter.
            if (ch is >= ' ' and <= (char)255 && !VietnameseTable.ContainsKey((byte)ch))
            {
                bytes.Add((byte)ch);
                continue;
            }
            throw new ArgumentException($"Không encode được ký tự: {ch}");
        }
        // Each character maps to exactly one byte, so this caps the normalized length at 256.
        if (bytes.Count > 256)
        {
            throw new ArgumentException("Tên nhân vật game tối đa 256 byte.");
        }
        return Convert.ToHexString(bytes.ToArray()).ToLowerInvariant();
    }

    public static string DecodeHex(string value)
    {
        // An odd length cannot form whole bytes. The 1024-character limit is 512 bytes, twice
        // EncodeHex's maximum.
        if (value.Length > 1024 || value.Length % 2 != 0)
        {
            throw new InvalidDataException("Hex text không hợp lệ.");
        }
        byte[] bytes;
        try
        {
            bytes = Convert.FromHexString(value);
        }
        catch (FormatException)
        {
            // Non-hex characters raise the same exception type as bad lengths.
            throw new InvalidDataException("Hex text không hợp lệ.");
        }
        var builder = new StringBuilder();
        foreach (var item in bytes)
        {
            // Control bytes are dropped rather than rejected.
            if (item < 32)
            {
                continue;
            }
            // Bytes outside the table decode to the character with the same code, mirroring
            // EncodeHex's direct branch.
            builder.Append(VietnameseTable.TryGetValue(item, out var ch) ? ch : (char)item);
        }
        return builder.ToString();
    }
}

public sealed record GameWindowState(int Pid, bool Hidden, bool Minimized, bool RamTrimmed = false);
public sealed record GameMemoryResult(int? Pid, bool Trimmed, double AvailablePercent);
