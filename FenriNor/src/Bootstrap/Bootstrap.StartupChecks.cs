/*
 * Runs a fixed sequence of self-tests and writes the outcome to a JSON file. The tests cover the
 * embedded package and its release signature, decoding of sample replies, a profile round trip,
 * the mission catalog, persistence in a throwaway temp directory, the trust store and device-key
 * signing, and optionally live server calls. Each passing test increments one shared counter. The
 * first failure throws, which ends the run, and WriteResultAsync turns that failure into an error
 * result with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using FenriNor.Core;
using Resources;
namespace Bootstrap;

internal static class StartupChecks
{
	/// <summary>
	/// The returned anonymous object reports how many checks passed in Steps and the labels
	/// gathered in checks. Setting skipRemote leaves out every network call.
	/// </summary>
	public static async Task<object> RunChecksAsync(bool skipRemote)
	{
		var passed = 0;
		var checks = new List<string>();
		using (var package = EmbeddedPackageLoader.Load())
		{
			// The release signature must split into exactly three dot-separated segments for this
			// check to pass.
			Check(package.Profile.Project == StringTable.ku() && package.Profile.Kind == StringTable.mU() && package.Profile.SecurityVersion == 3 && package.Profile.Attestation == StringTable.mu() && package.Profile.BridgeProtocol == 3 && package.Profile.Scripts.Count > 0 && package.ReleaseSignature.Split('.').Length == 3, StringTable.uU());
			Check(ReleaseVerifier.Verify(package.ReleaseSignature, StringTable.uu()).Release == package.Profile.Release, StringTable.uV());
		}
		var envelope = JsonSerializer.Deserialize<ApiEnvelope<AuthSession>>(StringTable.uv(), ApiClient.Json);
		Check(envelope is { Ok: true, Data: { SecurityVersion: 2, Account: { Id: 7 } account } } && account.Name == StringTable.uW() && envelope.Data!.Account.Characters[0].Level == 80 && envelope.Data!.Account.Policies[StringTable.PM()].IsVip, StringTable.uw());
		var snapshot = JsonSerializer.Deserialize<GameSnapshot>(StringTable.uX(), ApiClient.Json);
		Check(snapshot is { Ready: true, Guid: var guid } && guid == StringTable.ux() && snapshot!.Account == StringTable.uW() && snapshot.HpPotions[0].Name == StringTable.uY() && snapshot.Skills[0].Id == 849, StringTable.uy());
		var permit = JsonSerializer.Deserialize<RuntimePermitReply>(StringTable.uZ(), ApiClient.Json);
		Check(permit is { LeaseId: var leaseId } && leaseId == StringTable.uz() && permit!.Generation == 3 && permit.Policy?.ClientLimit == 7, StringTable.VA());
		var profileJson = JsonSerializer.Serialize(new AutoProfile
		{
			Radius = 33,
			Thief = new ThiefOptions { MaxRuns = 2 }
		}, ApiClient.Json);
		Check(profileJson.Contains(StringTable.Va()) && profileJson.Contains(StringTable.VB()) && JsonSerializer.Deserialize<AutoProfile>(profileJson, ApiClient.Json)!.Radius == 33, StringTable.Vb());
		using (var document = JsonDocument.Parse(StringTable.VC()))
		{
			var menu = MissionCatalog.Parse(document.RootElement).FindMenu(StringTable.Vc());
			Check(menu != null && menu.Available, StringTable.VD());
		}
		var tempRoot = Path.Combine(Path.GetTempPath(), StringTable.Vd() + Guid.NewGuid().ToString(StringTable.LookupString677()));
		try
		{
			var store = new LocalStore(tempRoot);
			// This step relies on the check above having already proved that envelope and its Data
			// are not null.
			store.SaveSessions(new List<AuthSession> { envelope!.Data! });
			Check(store.LoadSessions().Single().Account.Name == StringTable.uW(), StringTable.VE());
			store.SaveCloudRevision(StringTable.uW(), StringTable.ux(), 12);
			Check(store.LoadCloudRevision(StringTable.uW(), StringTable.ux()) == 12, StringTable.Ve());
			store.SaveProfile(StringTable.uW(), StringTable.ux(), new AutoProfile
			{
				Radius = 44
			});
			Check(store.LoadProfile(StringTable.uW(), StringTable.ux()).Radius == 44, StringTable.VF());
			var settings = store.LoadSettings();
			settings.DeviceKeyMode = StringTable.mW();
			store.SaveSettings(settings);
			// A fresh LocalStore on the same root must read back the mode, so the value has to
			// outlive the instance that saved it.
			Check(new LocalStore(tempRoot).LoadSettings().DeviceKeyMode == StringTable.mW(), StringTable.Vf());
			var trust = new TrustStore(TrustStore.Current.RuntimeKeys, TrustStore.Current.ReleaseKeys);
			// The cache file is placed inside the temp root, so the finally block removes it along
			// with everything else.
			trust.UseCache(Path.Combine(tempRoot, StringTable.P()));
			Check(trust.Sequence == 0 && trust.RuntimeKeys.Count >= 1 && trust.ReleaseKeys.Count >= 1, StringTable.VG());
			using (var identity = DeviceIdentity.Open(Guid.NewGuid().ToString(StringTable.mv()), DeviceIdentity.TpmKeyExists() ? StringTable.mx() : StringTable.mw()))
			{
				var payload = Encoding.UTF8.GetBytes(StringTable.Vg());
				// The signing input is the first two segments joined by the separator. The third
				// segment is the signature: 64 bytes, which is r and s of 32 bytes each in P-256
				// fixed-field form.
				var parts = identity.SignRequest(StringTable.VH(), payload, StringTable.Vh()).Split('.');
				using ECDsa ecdsa = ECDsa.Create(new ECParameters
				{
					Curve = ECCurve.NamedCurves.nistP256,
					Q = new ECPoint
					{
						X = Base64Url.Decode(identity.PublicJwk[StringTable.VI()], 32),
						Y = Base64Url.Decode(identity.PublicJwk[StringTable.Vi()], 32)
					}
				});
				Check(parts.Length == 3 && ecdsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + StringTable.BX() + parts[1]), Base64Url.Decode(parts[2], 64), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation), StringTable.VJ() + identity.KeyStorage + StringTable.BR());
				// The first segment is decoded and must not contain the listed marker.
				Check(!Encoding.UTF8.GetString(Base64Url.Decode(parts[0], 512)).Contains(StringTable.Vj()), StringTable.VK());
				checks.Add(StringTable.Vk() + identity.KeyStorage);
			}
			if (!skipRemote)
			{
				using ApiClient client = new ApiClient();
				var info = await client.GetPublicAsync(StringTable.VL(), null, default, 262144);
				Check(info.GetProperty(StringTable.Vl()).GetInt32() == 2, StringTable.VM());
				var nonce = Guid.NewGuid().ToString(StringTable.LookupString677());
				// The stopwatch starts before the request, so the elapsed time passed to
				// VerifyClock covers the whole round trip.
				var clock = Stopwatch.StartNew();
				var ticket = await client.GetClockTicketAsync(nonce);
				Check(new PermitVerifier().VerifyClock(ticket, nonce, clock.Elapsed) > 0, StringTable.Vm());
				await trust.RefreshAsync(client);
				Check(trust.Sequence >= 1, StringTable.VN());
				checks.Add(StringTable.Vn() + trust.Sequence);
				var updater = new AutoUpdater(client, Path.Combine(tempRoot, StringTable.Pk()));
				var release = await updater.FetchAsync();
				// When there is no release, only a label is added and the step counter stays the
				// same.
				if (release == null)
				{
					checks.Add(StringTable.VO());
				}
				else
				{
					Check(updater.Validate(release).Sequence == release.Sequence, StringTable.Vo());
					checks.Add(StringTable.VP() + release.Sequence);
				}
			}
		}
		finally
		{
			var fullPath = Path.GetFullPath(tempRoot);
			// The directory is deleted only if it resolves under the temp path, its name carries
			// the prefix from Vd, and it exists.
			if (fullPath.StartsWith(Path.GetFullPath(Path.GetTempPath()), StringComparison.OrdinalIgnoreCase) && Path.GetFileName(fullPath).StartsWith(StringTable.Vd(), StringComparison.Ordinal) && Directory.Exists(fullPath))
			{
				Directory.Delete(fullPath, recursive: true);
			}
		}
		// Lax is true only when neither assembly contains the type named by its lookup.
		return new
		{
			Mode = StringTable.Vq(),
			Steps = passed,
			Real = !skipRemote,
			Lax = typeof(ApiClient).Assembly.GetType(StringTable.Vp()) == null && typeof(StartupChecks).Assembly.GetType(StringTable.VQ()) == null,
			Version = ClientBuild.Version,
			Checks = checks
		};

		// Throws InvalidOperationException with the message on the first false condition, so no
		// later check runs.
		void Check(bool condition, string message)
		{
			if (!condition)
			{
				throw new InvalidOperationException(StringTable.py() + message);
			}
			passed++;
		}
	}

	public static async Task<int> WriteResultAsync(string outputPath, bool skipRemote)
	{
		var exitCode = 0;
		object result;
		try
		{
			// Exceptions outside the filter below propagate, and in that case no output file is
			// written.
			result = await RunChecksAsync(skipRemote);
		}
		catch (Exception ex) when (ex is InvalidOperationException || ex is InvalidDataException || ex is IOException || ex is JsonException || ex is ApiException || ex is HttpRequestException || ex is CryptographicException || ex is TaskCanceledException || ex is KeyNotFoundException)
		{
			result = new
			{
				Status = StringTable.Qd(),
				Error = ex.GetType().Name + StringTable.aY() + ex.Message
			};
			exitCode = 1;
		}
		// The file is written on both success and failure, replacing any file already at
		// outputPath.
		File.WriteAllText(outputPath, JsonSerializer.Serialize(result));
		return exitCode;
	}
}
