namespace FenriNor.Core;

/// <summary>
/// Unpadded base64url (RFC 4648 section 5), as used in JWS parts and JWK coordinates.
/// </summary>
public static class Base64Url
{
    /// <summary>
    /// Text that is not base64url, or that would decode to more than maxBytes bytes, is refused
    /// before decoding. Callers check exact lengths themselves.
    /// </summary>
    public static byte[] Decode(string text, int maxBytes)
    {
        if (text.Length > (maxBytes * 4L + 2) / 3 || !System.Buffers.Text.Base64Url.IsValid(text))
            throw new InvalidDataException("Invalid or oversized base64url text.");
        return System.Buffers.Text.Base64Url.DecodeFromChars(text);
    }

    public static string Encode(ReadOnlySpan<byte> data) => System.Buffers.Text.Base64Url.EncodeToString(data);
}
