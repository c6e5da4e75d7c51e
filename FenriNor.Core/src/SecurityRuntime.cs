/*
 * Tracks game processes launched under server-issued permits and keeps each bound to this
 * application instance. PrepareLaunchAsync gets and checks a launch permit, and Register ties it
 * to a PID plus that process's start time. ReconcileAsync later renews an expired permit and runs
 * the HELLO, CLOCK, PERMIT and BIND exchange with the game bridge before marking the slot active.
 * Owns, CanControl, LeaseId and ActivePids answer from the shared per-PID slot table, while
 * SweepExitedAsync removes slots whose process is gone and releases their server lease.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core;
public sealed partial class SecurityRuntime : IDisposable{
 /// <summary>
 /// The raw manifest text is sent with each launch request, while its verified form drives the
 /// local identity checks; SetReleaseManifest replaces both together.
 /// </summary>
 private readonly ApiClient _api;private readonly PermitVerifier _verifier;private string _releaseManifest;private SignedRelease _release;private readonly Action<string>? _diagnostic;
 private readonly ConcurrentDictionary<int,(string Message,DateTimeOffset At)>_lastErrors=new();
 /// <summary>
 /// All state is keyed by PID. _gates serializes ReconcileAsync per PID, separately from each
 /// slot's own Gate; _backoff holds the next allowed retry and its reason; _shutdown is cancelled
 /// by Dispose.
 /// </summary>
 private readonly ConcurrentDictionary<int,LeaseSlot>_slots=new();private readonly ConcurrentDictionary<int,SemaphoreSlim>_gates=new();private readonly ConcurrentDictionary<int,(DateTimeOffset Retry,string Reason)>_backoff=new();private readonly CancellationTokenSource _shutdown=new();
 /// <summary>
 /// Only ReleaseVerifier.Verify runs here, not the exact identity comparison done in
 /// SetReleaseManifest.
 /// </summary>
 public SecurityRuntime(ApiClient api,string releaseManifest,PermitVerifier? verifier=null,Action<string>? diagnostic=null){_api=api;_verifier=verifier??new PermitVerifier();_releaseManifest=releaseManifest;_release=ReleaseVerifier.Verify(releaseManifest,FenriNorEnvironment.ManifestKind);_diagnostic=diagnostic;}
 /// <summary>
 /// Repeats are suppressed per PID: the same message at 0s and 20s is reported once, but again at
 /// 35s. A different message is reported at once and restarts the window.
 /// </summary>
 private void ReportError(int pid,Exception error){var now=DateTimeOffset.UtcNow;if(_lastErrors.TryGetValue(pid,out var last)&&last.Message==error.Message&&now-last.At<TimeSpan.FromSeconds(30))return;_lastErrors[pid]=(error.Message,now);_diagnostic?.Invoke($"Security pid {pid}: {error.Message}");}
 /// <summary>
 /// ApiException codes are matched first, then exact message texts, then cancellation; anything
 /// else keeps its own message. The result becomes the backoff reason shown by Status.
 /// </summary>
 private static string Describe(Exception error){return error is ApiException{Code:"security_version_required"}?"A browser/server update is required before this account launch.":error is ApiException{Code:"rollback_rejected"}?"The server rejected this release as rolled back; reinstall the current release.":error.Message=="Client attestation is required."||error.Message=="The API did not accept attestation."?"Client attestation unavailable.":error.Message=="The API did not acknowledge the signed control envelope."?"Control envelope unavailable; client will retry fail-closed.":error.Message=="The native bridge did not acknowledge the runtime signer."?"Native runtime signer unavailable; client will retry.":error is OperationCanceledException?"Security runtime timed out.":error.Message;}
 /// <summary>
 /// All identity fields must equal the environment's values and the bridge protocol must be 3, or
 /// the call throws and the current manifest stays in force.
 /// </summary>
 public void SetReleaseManifest(string manifest){var release=ReleaseVerifier.Verify(manifest,FenriNorEnvironment.ManifestKind);if(release.Release!=FenriNorEnvironment.ActiveRelease||release.Realm!=FenriNorEnvironment.NativeRealm||release.Attestation!=FenriNorEnvironment.StrongAttestation||release.InstanceUuid!=FenriNorEnvironment.InstanceUuid||release.BridgeProtocol!=3)throw new InvalidDataException("The server does not expose this exact managed release identity.");_releaseManifest=manifest;_release=release;}
 /// <summary>
 /// A gone process stamps 0, and a new process reusing the PID has another start time, so either
 /// case makes Owns false.
 /// </summary>
 public bool Owns(int pid)=>_slots.TryGetValue(pid,out var slot)&&slot.Handshaken&&slot.StartStamp==ProcessStamp(pid);
 /// <summary>
 /// Also requires that the last reconcile saw this exact snapshot, that the slot is active and that
 /// its permit is still current.
 /// </summary>
 public bool CanControl(GameSnapshot snapshot){return Owns(snapshot.Pid)&&_slots.TryGetValue(snapshot.Pid,out var slot)&&slot.SnapshotGuid==snapshot.Guid&&slot.IsActive&&(slot.Permit?.IsCurrent??false);}
 public string? LeaseId(GameSnapshot snapshot){return CanControl(snapshot)&&_slots.TryGetValue(snapshot.Pid,out var slot)?slot.Permit?.Text("slotId"):null;}
 public string Status(int pid){return _slots.TryGetValue(pid,out var slot)?slot.StatusText:_backoff.TryGetValue(pid,out var backoff)?backoff.Reason:"Security not required yet";}
 /// <summary>
 /// Unlike Owns, this does not recheck the process start stamp.
 /// </summary>
 public IReadOnlySet<int> ActivePids()=>_slots.Where(item=>(item.Value.Permit?.IsCurrent??false)&&item.Value.IsActive&&item.Value.Handshaken).Select(item=>item.Key).ToHashSet();
 /// <summary>
 /// Start time as UTC file time, used as the process identity; 0 means the process is missing,
 /// exited or unreadable.
 /// </summary>
 private static long ProcessStamp(int pid){try{using var process=Process.GetProcessById(pid);return process.StartTime.ToUniversalTime().ToFileTimeUtc();}catch(Exception error)when(error is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception){return 0;}}
 public async Task<LaunchAuthorization> PrepareLaunchAsync(string account,AuthSession session,string realm,string release,AuthSession? sponsor=null,string? requestId=null,CancellationToken ct=default){
  if(session.SecurityVersion!=2)throw new InvalidOperationException("The account session does not support the required attested launch envelope.");
  if(release!=_release.Release||realm!=_release.Realm||_release.Attestation!=FenriNorEnvironment.StrongAttestation||_release.BridgeProtocol!=3)throw new InvalidOperationException("Launch release identity does not match the managed security manifest.");
  // Renewals pass the existing slot id here, so only a fresh launch gets a new GUID.
  var id=requestId??Guid.NewGuid().ToString("D");
  var reply=await _api.SendAsync<LaunchPermitReply>("v1/launch/attest",new{realm,release,releaseManifest=_releaseManifest,requestId=id,sponsorAccessToken=sponsor?.AccessToken},session.AccessToken,ct).ConfigureAwait(false);
  // Claims must match this machine, app instance, device, key thumbprint, account, realm, release,
  // strong attestation and instance UUID; validity is judged against server time.
  var verified=_verifier.Verify(reply.Permit,FenriNorEnvironment.PermitType,FenriNorEnvironment.LaunchAudience,new Dictionary<string,string>{[Permit.MachineClaim]=_api.Identity.MachineId,[Permit.AppClaim]=_api.Identity.AppInstanceId,[Permit.DeviceClaim]=_api.Identity.DeviceId,[Permit.MicrosoftUserClaim]=account,[Permit.RealmClaim]=realm,[Permit.ReleaseClaim]=release,[Permit.KeyThumbprintClaim]=_api.Identity.KeyThumbprint,[Permit.SecurityClaim]=FenriNorEnvironment.StrongAttestation,[Permit.InstanceClaim]=_release.InstanceUuid??string.Empty},_api.ServerNow);
  // Rejects a permit issued for another manifest sequence or another slot than the reply names.
  if(verified.Number(Permit.SequenceClaim)!=_release.Sequence||verified.Text("slotId")!=reply.SlotId)throw new InvalidDataException("Launch permit identity is stale or mismatched.");
  return new LaunchAuthorization(account,realm,release,reply,verified);
 }
 /// <summary>
 /// The new slot starts unhandshaken with no Permit, so Owns stays false until reconciliation binds
 /// it. A second registration of the same PID throws.
 /// </summary>
 public void Register(int pid,LaunchAuthorization grant){var stamp=ProcessStamp(pid);if(stamp==0)throw new IOException("The game process exited before security registration.");if(!_slots.TryAdd(pid,new LeaseSlot{Grant=grant,StartStamp=stamp}))throw new InvalidOperationException("This process is already under security control.");}
 /// <summary>
 /// Static so it can run before a slot exists.
 /// </summary>
 public static async Task<BridgeSecurityInfo> HelloAsync(int pid,CancellationToken ct=default){
  var info=JsonSerializer.Deserialize<BridgeSecurityInfo>(await GameBridge.ExchangeAsync(pid,"HELLO",ct).ConfigureAwait(false),ApiClient.Json)??throw new InvalidDataException("The game returned an empty security hello.");
  // Requires version 3, strong attestation, the same PID, 32-character bridge id and owner nonce,
  // and a key thumbprint recomputed from the reported public JWK.
  if(info.Version!=3||info.Attestation!=FenriNorEnvironment.StrongAttestation||info.Pid!=pid||info.BridgeId.Length!=32||info.OwnerNonce.Length!=32||info.PublicJwk==null||info.KeyThumbprint!=DeviceIdentity.Thumbprint(info.PublicJwk))throw new InvalidDataException("The game returned an invalid security hello.");
  return info;
 }
 private async Task BindBridgeAsync(int pid,LeaseSlot slot,BridgeSecurityInfo info,string accessToken,CancellationToken ct){
  if(slot.StartStamp!=ProcessStamp(pid))throw new IOException("Process identity changed before bridge verification.");
  if(info.Realm!=slot.Grant.Realm||info.Release!=slot.Grant.Release)throw new InvalidDataException("Bridge realm/release does not match the permit.");
  if(info.MachineId!=_api.Identity.MachineId)throw new InvalidDataException("Bridge belongs to another device.");
  // Another owner blocks only when the bridge also reports Ready; an empty owner or an unready
  // bridge is accepted.
  if(info.OwnerApp!=string.Empty&&info.OwnerApp!=_api.Identity.AppInstanceId&&info.Ready)throw new InvalidOperationException("Bridge is already controlled by another application instance.");
  // The bridge's clock ticket is exchanged with the server for a proof and handed back, giving the
  // bridge fresh time before it checks the permit chain.
  var ticket=await GameBridge.ExchangeAsync(pid,"CLOCK",ct).ConfigureAwait(false);
  var proof=await _api.GetClockTicketAsync(ticket,ct,accessToken).ConfigureAwait(false);
  if(await GameBridge.ExchangeAsync(pid,"CLOCKPROOF "+proof,ct).ConfigureAwait(false)!=Permit.ReplyOk)throw new IOException("The bridge rejected the fresh clock proof.");
  if(await GameBridge.ExchangeAsync(pid,"PERMIT "+slot.Grant.Reply.Permit,ct).ConfigureAwait(false)!=Permit.ReplyOk)throw new IOException("The bridge rejected the launch permit chain.");
  using var process=Process.GetCurrentProcess();
  // Ties the bridge id and nonce from HELLO to this application's PID and start time, signed with
  // the device key.
  var transcript=$"{info.BridgeId}.{info.OwnerNonce}.{Environment.ProcessId}.{process.StartTime.ToUniversalTime().ToFileTimeUtc()}";
  var attestation=_api.Identity.SignRequest(BridgeControlVerb.Bind,Encoding.ASCII.GetBytes(transcript));
  var reply=await GameBridge.ExchangeAsync(pid,$"BIND {_api.Identity.PublicJwk["crv"]} {_api.Identity.PublicJwk["x"]} {attestation}",ct).ConfigureAwait(false);
  if(reply!=Permit.ReplyOk)throw new IOException(reply=="BUSY"?"Another application owns this game process.":"The game bridge rejected ownership binding.");
  // Set only after BIND returns OK; any earlier failure throws and leaves the flag unchanged.
  slot.Handshaken=true;
 }
 public async Task EnsureLoginOwnerAsync(int pid,AuthSession session,AuthSession? sponsor=null,CancellationToken ct=default){
  // WaitAsync(0) makes a concurrent caller return at once without work instead of waiting.
  if(!_slots.TryGetValue(pid,out var existing)||!await existing.Gate.WaitAsync(0,ct).ConfigureAwait(false))return;
  try{if(existing.StartStamp!=ProcessStamp(pid))throw new IOException("Process identity changed before renewal.");
   // A renewed permit must reach the bridge, so renewal also forces a fresh HELLO and bind.
   var renew=!existing.Grant.Verified.IsCurrent;
   if(renew)existing.Grant=await PrepareLaunchAsync(existing.Grant.Account,session,existing.Grant.Realm,existing.Grant.Release,sponsor,existing.Grant.Reply.SlotId,ct).ConfigureAwait(false);
   if(renew||!existing.Handshaken){var hello=await HelloAsync(pid,ct).ConfigureAwait(false);await BindBridgeAsync(pid,existing,hello,session.AccessToken,ct).ConfigureAwait(false);}
  }finally{existing.Gate.Release();}
 }
 public async Task ReconcileAsync(GameSnapshot snapshot,AuthSession session,string realm,string release,AuthSession? sponsor=null,CancellationToken ct=default){
  // Calls inside the backoff window, or overlapping a running reconcile for the same PID, return
  // immediately.
  if(_backoff.TryGetValue(snapshot.Pid,out var old)&&old.Retry>DateTimeOffset.UtcNow)return;var gate=_gates.GetOrAdd(snapshot.Pid,_=>new SemaphoreSlim(1,1));if(!await gate.WaitAsync(0,ct).ConfigureAwait(false))return;
  // Success clears any backoff. The listed exception types set a 4-second retry with a described
  // reason; others, such as InvalidDataException from permit or hello checks, propagate without
  // backoff.
  try{await ReconcileCoreAsync(snapshot,session,realm,release,sponsor,ct).ConfigureAwait(false);_backoff.TryRemove(snapshot.Pid,out _);}
  catch(Exception error)when(error is IOException or ApiException or HttpRequestException or TimeoutException or OperationCanceledException or JsonException or InvalidOperationException){ReportError(snapshot.Pid,error);_backoff[snapshot.Pid]=(DateTimeOffset.UtcNow+TimeSpan.FromSeconds(4),Describe(error));}
  finally{gate.Release();}
 }
 /// <summary>
 /// Per-snapshot work for a registered process: renew and bind through EnsureLoginOwnerAsync, then
 /// mark the slot active for the snapshot's character with the permit in force. Unregistered PIDs
 /// are left alone.
 /// </summary>
 private async Task ReconcileCoreAsync(GameSnapshot snapshot,AuthSession session,string realm,string release,AuthSession? sponsor,CancellationToken ct){
  // A realm or release mismatch throws InvalidOperationException, which ReconcileAsync turns into
  // backoff.
  if(!_slots.TryGetValue(snapshot.Pid,out var slot))return;
  if(slot.Grant.Realm!=realm||slot.Grant.Release!=release)throw new InvalidOperationException("Launch release identity does not match the managed security manifest.");
  // Linked so Dispose also cancels bridge and server calls in flight.
  using var linked=CancellationTokenSource.CreateLinkedTokenSource(ct,_shutdown.Token);
  await EnsureLoginOwnerAsync(snapshot.Pid,session,sponsor,linked.Token).ConfigureAwait(false);
  var permit=slot.Grant.Verified;var now=DateTimeOffset.UtcNow;
  // Compared by reference because renewal installs a new verified object: IssuedAt is set once,
  // RenewedAt on each replacement.
  if(!ReferenceEquals(slot.Permit,permit)){if(slot.Permit is null)slot.IssuedAt=now;slot.RenewedAt=now;slot.Permit=permit;}
  slot.SnapshotGuid=snapshot.Guid;slot.IsActive=slot.Handshaken&&permit.IsCurrent;
  slot.StatusText=slot.IsActive?"Secured":"Waiting for native ownership";
 }
 public async Task ReleaseLaunchAsync(LaunchAuthorization grant,AuthSession session,CancellationToken ct=default){await _api.SendAsync<JsonElement>("v1/launch/release",new{slotId=grant.Reply.SlotId},session.AccessToken,ct).ConfigureAwait(false);}
 public async Task SweepExitedAsync(IReadOnlyDictionary<string,AuthSession> sessions,CancellationToken ct=default){
  // A changed stamp, from exit or PID reuse, removes the slot and all its per-PID state. The
  // server release runs only if a session exists for the account, and listed failures are ignored,
  // so the local removal stands.
  foreach(var item in _slots.ToArray())if(ProcessStamp(item.Key)!=item.Value.StartStamp&&_slots.TryRemove(item.Key,out var context)){_gates.TryRemove(item.Key,out _);_backoff.TryRemove(item.Key,out _);_lastErrors.TryRemove(item.Key,out _);if(sessions.TryGetValue(context.Grant.Account,out var session))try{await ReleaseLaunchAsync(context.Grant,session,ct).ConfigureAwait(false);}catch(Exception error)when(error is ApiException or IOException or HttpRequestException or OperationCanceledException){}}
 }
 /// <summary>
 /// Cancelling first stops in-flight reconciles through their linked tokens.
 /// </summary>
 public void Dispose(){_shutdown.Cancel();_shutdown.Dispose();}
 /// <summary>
 /// Per-process lease state; Gate guards renewal and binding in EnsureLoginOwnerAsync, and Permit
 /// is the verified permit last applied by reconciliation.
 /// </summary>
 private sealed class LeaseSlot{public required LaunchAuthorization Grant;public long StartStamp;public bool Handshaken;public bool IsActive;public string SnapshotGuid=string.Empty;public string StatusText="Waiting for native ownership";public readonly SemaphoreSlim Gate=new(1,1);public VerifiedPermit? Permit;public DateTimeOffset IssuedAt;public DateTimeOffset RenewedAt;}
}
