namespace FenriNor.Core;

/// <summary>
/// Reply wrapper of the backend: {"ok":true,"data":...}. ApiClient unwraps it for every typed call.
/// </summary>
public sealed class ApiEnvelope<T>
{
    public bool Ok { get; set; }
    public T? Data { get; set; }
}
