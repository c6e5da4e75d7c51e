namespace FenriNor.Core;

/// <summary>A named support image and its bytes.</summary>
public sealed record SupportImage(string Name, byte[] Bytes);
