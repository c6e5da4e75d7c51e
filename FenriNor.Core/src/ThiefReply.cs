namespace FenriNor.Core;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using App.Text;

// @brief Server-to-client state update for Thief mode.
// @param Room The room identifier.
// @param Phase The current phase reported by the server.
// @param Message A status or error message from the server.
// @param Role The client's assigned role.
// @param Ready The number of ready players, at most Total.
// @param Total The number of players in the room (1 to 6).
// @param Progress The current progress value (0 to 31).
// @param Run The run number (1 to 20).
// @param Step The current step within the run.
// @param Sequence The sequence number of this reply (at least 1).
// @param LeaseMs The lease in milliseconds (500 to 3000).
// @param Command The command to execute; required.
// @param Members The room's members (at most 6); required.
// @param Target An optional array of target values.
// @param Proof The proof of this reply's command (ThiefWire.ProofSequence reads its character, account and sequence).
public sealed record ThiefReply(string Room, string Phase, string Message, string Role,
 int Ready, int Total, int Progress, int Run, int Step, int Sequence, int LeaseMs,
 ThiefCommand Command, List<ThiefMember> Members, int[]? Target = null, string Proof = "")
{
 // @brief Validates structural bounds on numeric fields and the command.
 // @throws InvalidDataException If any field falls outside its protocol bounds.
 public void Validate()
 {
  if (!Regex.IsMatch(Room??StringTable.ThiefValidatePattern(),StringTable.ThiefValidateRoomPattern())||Sequence<1||Total<1||Total>6||Ready<0||Ready>Total||Progress<0||Progress>31||Run<1||Run>20||LeaseMs<500||LeaseMs>3000||Command==null||Members==null||Members.Count>6)throw new InvalidDataException(StringTable.ThiefValidateErr());
  foreach(var n in Command is {Scene:var s,Instance:var i,Target:var target,X:var x,Z:var z}?new[]{s,i,target,x,z}:new int[0])if(n<0)throw new InvalidDataException(StringTable.ThiefValidateNegativeErr());
  if(Command.Op is<0 or>3)throw new InvalidDataException(StringTable.ThiefValidateOpErr());
 }
}
