namespace FenriNor.Core;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using App.Text;

// @brief Provides utility functions for encoding Thief replies and reading request proofs.
public static class ThiefWire
{
 // @brief Encodes the enabled flag, the reply's sequence and its command into a delimited string.
 // @param enabled Whether the command's operation is passed on.
 // @param reply The server reply, or null for an empty command.
 // @param skill Additional skill value (default 0).
 // @param focus Additional focus value (default 0).
 // @returns The delimited string of ten integer fields.
 // @throws ArgumentException If skill or focus values are negative.
 public static string Encode(bool enabled,ThiefReply? reply,int skill=0,int focus=0)
 {
  reply?.Validate();
  var c=reply?.Command??new ThiefCommand(0,0,0,0,0,0);
  if(skill<0||focus<0)throw new ArgumentException(StringTable.ThiefEncodeErr());
  return string.Join(StringTable.ThiefSep(),new[]{enabled?1:0,enabled?c.Op:0,reply?.Sequence??0,c.Scene,c.Instance,c.Target,c.X,c.Z,skill,focus});
 }

 // @brief Reads the sequence number from a proof whose hex-encoded JSON payload matches the given identity and account.
 // @returns The sequence number, or 0 if the proof is malformed or does not match.
 public static int ProofSequence(string proof,string guid,string account)
 {
  if(proof.Length>8192||!Regex.IsMatch(proof,StringTable.ThiefProofPattern()))return 0;
  try
  {
   var dot=proof.IndexOf('.');
   using var doc=JsonDocument.Parse(Convert.FromHexString(proof.Substring(0,dot)));
   var root=doc.RootElement;
   if(root.GetProperty(StringTable.ThiefProofGuidKey()).GetString()!=guid||root.GetProperty(StringTable.ThiefProofAccountKey()).GetString()!=account)return 0;
   return root.GetProperty(StringTable.ThiefProofSequenceKey()).GetInt32();
  }
  catch(Exception e)when(e is JsonException or FormatException or InvalidOperationException or KeyNotFoundException or ArgumentOutOfRangeException)
  {
   return 0;
  }
 }
}
