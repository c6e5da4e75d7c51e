/*
 * Keeps game passwords per account in memory only as sealed bytes from Dpapi.Protect, and can save
 * remembered ones as Base64 in a JSON file named game-login.sealed under the given root. The
 * constructor loads that file into both dictionaries; an unreadable or malformed file starts
 * empty, and entries that are not valid Base64 are skipped. Set, Remove and Clear change memory
 * first, then Persist merges just that change into the file under a named mutex, keeping entries
 * that other instances wrote.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FenriNor.Core;

public sealed class GameCredentials : IDisposable
{
	private readonly string state;
	private readonly Dictionary<string, byte[]> items = new(StringComparer.Ordinal);
	private readonly bool durable;
	/// <summary>
	/// Base64 text of remembered accounts, as last merged with the file; accounts set without
	/// remember live only in items.
	/// </summary>
	private readonly Dictionary<string, string> sealedCache;

	public GameCredentials(string root, bool persist = true)
	{
		durable = persist;
		state = Path.Combine(root, "game-login.sealed");
		try
		{
			sealedCache = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(state), ApiClient.Json) ?? [];
		}
		catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
		{
			sealedCache = [];
		}
		foreach (var kv in sealedCache)
		{
			try { items[kv.Key] = Convert.FromBase64String(kv.Value); }
			catch (FormatException) { }
		}
	}

	public bool Contains(string account)
	{
		return items.ContainsKey(account);
	}

	public void Set(string account, string password, bool remember)
	{
		var raw = Encoding.UTF8.GetBytes(password);
		try
		{
			// Checks bytes, not characters, so any non-ASCII input fails the 33–126 range; "pass
			// word" fails because a space is 32.
			if (raw.Length is < 1 or > 32 || raw.Any(b => b is < 33 or > 126))
			{
				throw new ArgumentException("게임 비밀번호는 출력 가능한 ASCII 1~32자여야 합니다.");
			}

			// Wipes the old sealed bytes before they are replaced.
			Zero(account);
			var sealed_ = Dpapi.Protect(raw);
			items[account] = sealed_;
			if (remember)
			{ sealedCache[account] = Convert.ToBase64String(sealed_); }
			else
			{ sealedCache.Remove(account); }
			Persist(account);
		}
		finally
		{
			// The plaintext is wiped even when validation throws.
			CryptographicOperations.ZeroMemory(raw);
		}
	}

	public byte[] Reveal(string account)
	{
		if (!items.TryGetValue(account, out var sealed_))
		{
			throw new InvalidOperationException("저장된 게임 비밀번호가 없습니다.");
		}

		// The stored copy stays sealed; only the returned array holds the plaintext.
		return Dpapi.Unprotect(sealed_);
	}

	public void Remove(string account)
	{
		Zero(account);
		sealedCache.Remove(account);
		Persist(account);
	}

	public void Clear()
	{
		foreach (var v in items.Values)
		{ CryptographicOperations.ZeroMemory(v); }
		items.Clear();
		sealedCache.Clear();
		// A null account makes Persist delete the whole file instead of merging one entry.
		Persist(null);
	}

	private void Zero(string account)
	{
		if (items.Remove(account, out var v))
		{
			CryptographicOperations.ZeroMemory(v);
		}
	}

	private void Persist(string? account)
	{
		if (!durable)
		{
			return;
		}
		// The name hashes the upper-cased full path, so every process using this file, in any
		// letter case, takes the same lock.
		var gate = "FenriNor.GameCredentials." +
			Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(state).ToUpperInvariant())));
		using var lockGate = new Mutex(false, gate);
		bool owned;
		try { owned = lockGate.WaitOne(TimeSpan.FromSeconds(5)); }
		catch (AbandonedMutexException) { owned = true; }
		if (!owned)
		{
			throw new IOException("계정 저장소가 사용 중입니다.");
		}
		try
		{
			if (account is null)
			{
				if (File.Exists(state))
				{ File.Delete(state); }
				return;
			}
			Dictionary<string, string> disk = [];
			if (File.Exists(state))
			{ disk = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllBytes(state), ApiClient.Json) ?? throw new IOException("계정 저장소 형식이 올바르지 않습니다."); }
			if (sealedCache.TryGetValue(account, out var s)) { disk[account] = s; } else { disk.Remove(account); }
			if (disk.Count == 0)
			{
				if (File.Exists(state))
				{ File.Delete(state); }
			}
			else
			{
				LocalStore.Atomic(state, JsonSerializer.SerializeToUtf8Bytes(disk, ApiClient.Json));
			}
			// sealedCache now mirrors the file, but items is not reloaded from it.
			sealedCache.Clear();
			foreach (var kv in disk)
			{ sealedCache[kv.Key] = kv.Value; }
		}
		finally { lockGate.ReleaseMutex(); }
	}

	/// <summary>
	/// Wipes memory only and leaves the file alone.
	/// </summary>
	public void Dispose()
	{
		foreach (var v in items.Values)
		{
			CryptographicOperations.ZeroMemory(v);
		}
		items.Clear();
	}
}

public sealed record RememberedCharacter(string NameHex, string DisplayName, string Guid);

public sealed record GameLoginRole(int Index, string NameHex, int ClassId, int Level, bool Deleting)
{
	public string DisplayName => GameText.DecodeHex(NameHex);
}

public sealed record GameLoginState(
	int Protocol,
	int Pid,
	string Stage,
	string Account,
	string SubmittedAccount,
	string RequestId,
	string Error,
	string ServerKey,
	string SelectedRoleHex,
	List<GameLoginRole> Roles,
	long RetryAfterMs = 0,
	int Attempt = 0,
	bool AutoOwned = false,
	bool RoleAutoArmed = false,
	string WantedRoleHex = "");
