/*
 * Declares immutable records for mission replies, actions, legs, points and plans; as records,
 * each compares by value.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenriNor.Core;

/// <summary>
/// Parameters from Command onward have defaults, so callers may leave them out.
/// </summary>
public sealed record ClientMissionReply(string MissionId, string Status, string Phase, string Message, int RetryAfterMs,
    string Orchestration, string Execution, ClientMissionAction? Command = null, MissionDirective? Directive = null,
    string Role = "", int Ready = 0, int Total = 0, int Run = 0, string Map = "");
public sealed record ClientMissionAction(string Id, string Operation, long ExpiresAt, string? Payload);
/// <summary>
/// Then is -1 when not supplied.
/// </summary>
public sealed record MissionLeg(int Scene, double X, double Z, int Script, int Action, int To, int Then = -1);
public sealed record MissionPoint(int Scene, double X, double Z);
/// <summary>
/// Templates is null when not supplied.
/// </summary>
public sealed record MissionPlan(string Kind, double[] Post, double[] Boss, bool Striker = false,
    bool Strike = false, int[]? Templates = null);
