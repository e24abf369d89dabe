/*
 * Keeps saved account credentials in one file under the user's application-data folder, with each
 * field encrypted separately by AES under a 32-byte key derived from machine and user identity
 * plus a per-install salt. The constructor loads or creates the salt, derives the key and upgrades
 * older file layouts. After that, each public method loads the whole store, works on it in memory
 * and, when it changes something, writes the whole file back. Entries are found by a SHA-256 hash
 * of "serverId:username", so a lookup needs the exact strings used when storing. Failures inside
 * the public methods are logged and returned as false, null or empty results rather than thrown.
 */
using System.Security.Cryptography;
using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Infrastructure.Helpers;

namespace TalroRio.Horizon.Infrastructure.Security;

/// <summary>
/// Secure credential store that encrypts and stores account passwords locally.
/// Uses AES-256 encryption with machine-specific key derivation.
/// </summary>
public class SecureCredentialStore : ICredentialStore
{
    #region Storage Models

    /// <summary>
    /// Root storage container for all account credentials
    /// </summary>
    private class CredentialStore
    {
        /// <summary>
        /// Defaults to 3, so a new store is written as version 3. A file whose JSON has no version
        /// field also reads back as 3, which the migration check treats as already current.
        /// </summary>
        public int Version { get; set; } = 3;
        /// <summary>
        /// Keyed by the Base64 SHA-256 hash from CreateHashedKey, so a second store for the same
        /// server and username replaces the first.
        /// </summary>
        public Dictionary<string, CredentialEntry> Credentials { get; set; } = new();
    }

    /// <summary>
    /// Individual credential entry stored in the credential store
    /// </summary>
    private class CredentialEntry
    {
        /// <summary>
        /// Each field holds Base64 of a 16-byte IV followed by AES ciphertext from Encrypt. Every
        /// field gets its own random IV, so equal values never give equal stored text.
        /// </summary>
        public string EncryptedUsername { get; set; } = string.Empty;
        public string EncryptedServerId { get; set; } = string.Empty;
        public string EncryptedServerName { get; set; } = string.Empty;
        /// <summary>
        /// Null when the account has no password; readers report that as HasPassword false or a
        /// null password without decrypting anything.
        /// </summary>
        public string? EncryptedPassword { get; set; }
    }

    /// <summary>
    /// Legacy format for migration from v2 and earlier
    /// </summary>
    private class LegacyCredentialStoreV2
    {
        /// <summary>
        /// Read from the same JSON shape as the current store, but the entry fields below hold
        /// plain text rather than ciphertext.
        /// </summary>
        public int Version { get; set; }
        public Dictionary<string, LegacyCredentialEntryV2> Credentials { get; set; } = new();
    }

    private class LegacyCredentialEntryV2
    {
        public string Username { get; set; } = string.Empty;
        public string ServerId { get; set; } = string.Empty;
        public string ServerName { get; set; } = string.Empty;
        /// <summary>
        /// Carried into the current format unchanged by MigrateFromV2, so it is not encrypted a
        /// second time.
        /// </summary>
        public string? EncryptedPassword { get; set; }
    }

    #endregion

    #region Constants

    /// <summary>
    /// Passed unchanged to every DatCrypto.Encrypt and DatCrypto.Decrypt call on the credentials
    /// file, so reads and writes of that file share the same value.
    /// </summary>
    private const int CredentialFileSeed = 0x7A3F;
    private readonly string _storePath;
    private readonly string _saltFilePath;
    /// <summary>
    /// 32 bytes from GenerateMasterKey, used as the AES key for every field and fixed for the
    /// lifetime of the instance.
    /// </summary>
    private readonly byte[] _masterKey;
    /// <summary>
    /// 32 bytes read from or written to the salt file; it must be set before GenerateMasterKey runs
    /// because the key derivation reads it.
    /// </summary>
    private readonly byte[] _salt;
    private readonly ILoggingService _logger;

    /// <summary>
    /// Camel-case naming makes the stored property names credentials, encryptedUsername and so on.
    /// The same options are used for reading, so a file must use those names to be understood.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    #endregion

    public SecureCredentialStore(ILoggingService logger)
    {
        _logger = logger;
        // The order below matters: the salt must exist before the key is derived, and the key must
        // exist before migration, which encrypts fields with it. Any failure is logged and
        // rethrown, so construction fails instead of returning a half-initialized instance.
        try
        {
            var appDataPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Primal"
            );

            _storePath = System.IO.Path.Combine(appDataPath, "credentials.dat");
            // The salt path also names the identity file, which GenerateMasterKey keeps at this
            // path with ".id" appended.
            _saltFilePath = System.IO.Path.Combine(appDataPath, ".salt");

            _logger.LogDebug("SCS", "Storage path initialized");

            // Initialize or load salt
            _salt = InitializeSalt();

            // Generate unique key based on machine and user
            _masterKey = GenerateMasterKey();

            // Create directory if it doesn't exist
            var directory = System.IO.Path.GetDirectoryName(_storePath);
            if (!System.IO.Directory.Exists(directory))
            {
                _logger.LogInfo("SCS", "Creating app directory");
                System.IO.Directory.CreateDirectory(directory!);
            }

            // Auto-migrate from old format if needed
            MigrateLegacyFormat();

            _logger.LogInfo("SCS", "Ready");
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Initialization failed", ex);
            throw;
        }
    }

    /// <summary>
    /// Stores a credential securely for future automatic logins.
    /// </summary>
    public Task<bool> StoreCredentialAsync(SavedCredential credential)
    {
        try
        {
            // Username and server ID are both required because together they form the lookup key;
            // server name and password may be missing.
            if (string.IsNullOrWhiteSpace(credential.Username))
            {
                _logger.LogWarning("SCS", "Invalid credential: missing username");
                return Task.FromResult(false);
            }

            if (string.IsNullOrWhiteSpace(credential.ServerId))
            {
                _logger.LogWarning("SCS", "Invalid credential: missing server ID");
                return Task.FromResult(false);
            }

            // Only the first three characters of the username are logged: "alice" shows as
            // "ali***", and a one-character name shows whole, followed by the stars.
            _logger.LogDebug("SCS", $"Storing credential for user: {credential.Username[..Math.Min(3, credential.Username.Length)]}*** on server: {credential.ServerId}");
            var store = LoadCredentialStore();

            // Create a hashed key for lookup (server + username) for consistency
            var hashedKey = CreateHashedKey(credential.ServerId, credential.Username);

            // A null server name is stored as an encrypted empty string, and a null password stays
            // null so HasPassword later reads false. The password value is encrypted here in
            // whatever form the caller passed it.
            var entry = new CredentialEntry
            {
                EncryptedUsername = Convert.ToBase64String(Encrypt(credential.Username)),
                EncryptedServerId = Convert.ToBase64String(Encrypt(credential.ServerId)),
                EncryptedServerName = Convert.ToBase64String(Encrypt(credential.ServerName ?? string.Empty)),
                EncryptedPassword = credential.EncryptedPassword != null
                    ? Convert.ToBase64String(Encrypt(credential.EncryptedPassword))
                    : null,
            };

            // Indexer assignment adds or replaces, so storing the same server and username twice
            // keeps only the newest entry before the whole store is rewritten.
            store.Credentials[hashedKey] = entry;
            SaveCredentialStore(store);

            _logger.LogInfo("SCS", "Credential stored successfully");

            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to store credential", ex);
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Retrieves a stored credential for a specific server and username.
    /// </summary>
    public Task<SavedCredential?> GetCredentialAsync(string serverId, string username)
    {
        try
        {
            var store = LoadCredentialStore();
            var hashedKey = CreateHashedKey(serverId, username);

            Console.WriteLine($"SecureCredentialStore: Looking up key hash for serverId={serverId}, username={username}");
            Console.WriteLine($"SecureCredentialStore: Store has {store.Credentials.Count} credentials");
            Console.WriteLine($"SecureCredentialStore: Looking for hashed key: {hashedKey[..Math.Min(20, hashedKey.Length)]}...");

            // Only an exact hash match is found; "srv1" with "Bob" and "srv1" with "bob" produce
            // different keys.
            if (store.Credentials.TryGetValue(hashedKey, out var entry))
            {
                Console.WriteLine($"SecureCredentialStore: Found credential entry");
                // The password is not decrypted here. The result carries the marker "[ENCRYPTED]"
                // when one is stored, and GetPasswordAsync must be called for the real value.
                var credential = new SavedCredential
                {
                    Username = DecryptValue(Convert.FromBase64String(entry.EncryptedUsername)),
                    ServerId = DecryptValue(Convert.FromBase64String(entry.EncryptedServerId)),
                    ServerName = DecryptValue(Convert.FromBase64String(entry.EncryptedServerName)),
                    EncryptedPassword = entry.EncryptedPassword != null ? "[ENCRYPTED]" : null
                };

                return Task.FromResult<SavedCredential?>(credential);
            }

            Console.WriteLine($"SecureCredentialStore: No credential found for this key");

            // Log all available keys for debugging
            foreach (var key in store.Credentials.Keys)
            {
                // Prints only the first 20 of the 44 Base64 characters of each stored key.
                Console.WriteLine($"SecureCredentialStore: Available key: {key[..Math.Min(20, key.Length)]}...");
            }

            return Task.FromResult<SavedCredential?>(null);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"SecureCredentialStore: Exception: {ex.Message}");
            _logger.LogError("SCS", "Failed to get credential", ex);
            return Task.FromResult<SavedCredential?>(null);
        }
    }

    /// <summary>
    /// Retrieves the decrypted password for a specific server and username.
    /// </summary>
    public Task<string?> GetPasswordAsync(string serverId, string username)
    {
        try
        {
            var store = LoadCredentialStore();
            var hashedKey = CreateHashedKey(serverId, username);

            // A missing entry and an entry saved without a password both give null. A decryption
            // failure also ends up as null through the catch, so the result alone cannot tell
            // these cases apart.
            if (store.Credentials.TryGetValue(hashedKey, out var entry) && entry.EncryptedPassword != null)
            {
                var passwordBytes = Convert.FromBase64String(entry.EncryptedPassword);
                var decryptedPassword = DecryptValue(passwordBytes);
                return Task.FromResult<string?>(decryptedPassword);
            }

            return Task.FromResult<string?>(null);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to get password", ex);
            return Task.FromResult<string?>(null);
        }
    }

    /// <summary>
    /// Deletes a stored credential.
    /// </summary>
    public Task DeleteCredentialAsync(string serverId, string username)
    {
        try
        {
            var store = LoadCredentialStore();
            var hashedKey = CreateHashedKey(serverId, username);

            // Remove returns false for an absent key, and then the file is not rewritten.
            if (store.Credentials.Remove(hashedKey))
            {
                SaveCredentialStore(store);
                _logger.LogInfo("SCS", "Credential deleted");
            }

            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to delete credential", ex);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Lists all stored credentials as SavedCredential objects.
    /// </summary>
    public Task<List<SavedCredential>> ListCredentialsAsync()
    {
        try
        {
            // All entries are decrypted inside one query. If a single entry fails to decode or
            // decrypt, the query throws and the catch returns an empty list rather than the
            // remaining entries.
            var store = LoadCredentialStore();

            // Convert stored entries back to SavedCredential objects
            var credentials = store.Credentials.Values.Select(entry => new SavedCredential
            {
                Username = DecryptValue(Convert.FromBase64String(entry.EncryptedUsername)),
                ServerId = DecryptValue(Convert.FromBase64String(entry.EncryptedServerId)),
                ServerName = DecryptValue(Convert.FromBase64String(entry.EncryptedServerName)),
                EncryptedPassword = entry.EncryptedPassword != null ? "[ENCRYPTED]" : null
            }).ToList();

            return Task.FromResult(credentials);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to list credentials", ex);
            return Task.FromResult(new List<SavedCredential>());
        }
    }

    /// <summary>
    /// Lists all stored credentials for a specific server.
    /// </summary>
    public Task<List<SavedCredential>> ListCredentialsForServerAsync(string serverId)
    {
        try
        {
            var store = LoadCredentialStore();
            // Filtering happens after decryption because stored server IDs use random IVs and
            // cannot be matched as ciphertext. The comparison is exact and case-sensitive, and one
            // undecryptable entry anywhere in the store empties the result.
            var serverCredentials = store.Credentials.Values.Select(entry => new SavedCredential
            {
                Username = DecryptValue(Convert.FromBase64String(entry.EncryptedUsername)),
                ServerId = DecryptValue(Convert.FromBase64String(entry.EncryptedServerId)),
                ServerName = DecryptValue(Convert.FromBase64String(entry.EncryptedServerName)),
                EncryptedPassword = entry.EncryptedPassword != null ? "[ENCRYPTED]" : null
            }).Where(c => c.ServerId == serverId).ToList();
            return Task.FromResult(serverCredentials);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to list credentials for server", ex);
            return Task.FromResult(new List<SavedCredential>());
        }
    }

    /// <summary>
    /// Gets all stored accounts (usernames) for display in account selector.
    /// </summary>
    public Task<List<PrimalAccount>> GetAccountsAsync()
    {
        try
        {
            var store = LoadCredentialStore();
            // HasPassword only records whether a password is stored; no password is decrypted for
            // this list.
            var accounts = store.Credentials.Values
                .Select(entry => new PrimalAccount
                {
                    Username = DecryptValue(Convert.FromBase64String(entry.EncryptedUsername)),
                    ServerId = DecryptValue(Convert.FromBase64String(entry.EncryptedServerId)),
                    ServerName = DecryptValue(Convert.FromBase64String(entry.EncryptedServerName)),
                    HasPassword = entry.EncryptedPassword != null
                })
                .ToList();

            return Task.FromResult(accounts);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to get accounts", ex);
            return Task.FromResult(new List<PrimalAccount>());
        }
    }

    /// <summary>
    /// Gets all stored accounts for a specific server.
    /// </summary>
    public Task<List<PrimalAccount>> GetAccountsForServerAsync(string serverId)
    {
        try
        {
            var store = LoadCredentialStore();
            // Builds the same accounts as GetAccountsAsync, then keeps those whose decrypted
            // server ID equals serverId exactly and case-sensitively.
            var accounts = store.Credentials.Values
                .Select(entry => new PrimalAccount
                {
                    Username = DecryptValue(Convert.FromBase64String(entry.EncryptedUsername)),
                    ServerId = DecryptValue(Convert.FromBase64String(entry.EncryptedServerId)),
                    ServerName = DecryptValue(Convert.FromBase64String(entry.EncryptedServerName)),
                    HasPassword = entry.EncryptedPassword != null
                })
                .Where(a => a.ServerId == serverId)
                .ToList();
            return Task.FromResult(accounts);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to get accounts for server", ex);
            return Task.FromResult(new List<PrimalAccount>());
        }
    }

    /// <summary>
    /// Legacy method for backward compatibility. Stores a credential with key/value.
    /// Use StoreCredentialAsync with SavedCredential model instead.
    /// </summary>
    public Task<bool> StoreKey(string key, string value)
    {
        try
        {
            // Both key and value must be non-blank here, unlike StoreCredentialAsync, which
            // accepts a missing password.
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
            {
                _logger.LogWarning("SCS", "Invalid credential data provided");
                return Task.FromResult(false);
            }

            _logger.LogDebug("SCS", $"[Legacy] Storing credential for key: {key[..Math.Min(3, key.Length)]}***");
            var store = LoadCredentialStore();
            // The key is split by PrimalAccount.ParseCredentialKey and then hashed the same way as
            // in the newer methods. Entries written here can therefore be read by GetPasswordAsync
            // with the same two parts.
            var (serverId, username) = PrimalAccount.ParseCredentialKey(key);
            var hashedKey = CreateHashedKey(serverId, username);

            // The value is treated as the password and encrypted. The server name is unknown here
            // and is stored as an encrypted empty string.
            var entry = new CredentialEntry
            {
                EncryptedUsername = Convert.ToBase64String(Encrypt(username)),
                EncryptedServerId = Convert.ToBase64String(Encrypt(serverId)),
                EncryptedServerName = Convert.ToBase64String(Encrypt(string.Empty)),
                EncryptedPassword = Convert.ToBase64String(Encrypt(value))
            };

            store.Credentials[hashedKey] = entry;
            SaveCredentialStore(store);

            _logger.LogInfo("SCS", "[Legacy] Credential stored successfully");

            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "[Legacy] Failed to store credential", ex);
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Legacy method for backward compatibility. Gets a stored credential by key.
    /// Use GetCredentialAsync instead.
    /// </summary>
    public Task<string?> GetKey(string key)
    {
        try
        {
            var store = LoadCredentialStore();
            // Resolves to the same entry GetPasswordAsync would. It returns the decrypted
            // password, or null when there is no entry, no password or any failure.
            var (serverId, username) = PrimalAccount.ParseCredentialKey(key);
            var hashedKey = CreateHashedKey(serverId, username);

            if (store.Credentials.TryGetValue(hashedKey, out var entry) && entry.EncryptedPassword != null)
            {
                var passwordBytes = Convert.FromBase64String(entry.EncryptedPassword);
                return Task.FromResult<string?>(DecryptValue(passwordBytes));
            }

            return Task.FromResult<string?>(null);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "[Legacy] Failed to get key", ex);
            return Task.FromResult<string?>(null);
        }
    }

    /// <summary>
    /// Legacy method for backward compatibility. Deletes a stored credential by key.
    /// Use DeleteCredentialAsync instead.
    /// </summary>
    public Task DeleteKey(string key)
    {
        try
        {
            var store = LoadCredentialStore();
            var (serverId, username) = PrimalAccount.ParseCredentialKey(key);
            var hashedKey = CreateHashedKey(serverId, username);

            // As in DeleteCredentialAsync, the file is rewritten only when an entry was actually
            // removed.
            if (store.Credentials.Remove(hashedKey))
            {
                SaveCredentialStore(store);
            }

            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "[Legacy] Failed to delete key", ex);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Legacy method for backward compatibility. Lists all stored credential keys.
    /// </summary>
    public Task<List<string>> ListKeys()
    {
        try
        {
            var store = LoadCredentialStore();
            // Rebuilds each key as "serverId:username" from the decrypted fields, for example
            // "srv1:alice". One undecryptable entry makes the whole list empty through the catch.
            var keys = store.Credentials.Values.Select(e => {
                var serverId = DecryptValue(Convert.FromBase64String(e.EncryptedServerId));
                var username = DecryptValue(Convert.FromBase64String(e.EncryptedUsername));
                return $"{serverId}:{username}";
            }).ToList();

            return Task.FromResult(keys);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "[Legacy] Failed to list keys", ex);
            return Task.FromResult(new List<string>());
        }
    }

    #region Private Methods

    private CredentialStore LoadCredentialStore()
    {
        // A missing file is not an error; it gives an empty version-3 store, and the first save
        // creates the file.
        if (!System.IO.File.Exists(_storePath))
        {
            return new CredentialStore();
        }

        try
        {
            var encryptedData = System.IO.File.ReadAllBytes(_storePath);
            // Undoes SaveCredentialStore in reverse order: DatCrypto output first, then UTF-8
            // bytes, then JSON.
            var jsonData = DatCrypto.Decrypt(encryptedData, CredentialFileSeed);
            var json = System.Text.Encoding.UTF8.GetString(jsonData);
            // A JSON literal null deserializes to null, which also falls back to an empty store.
            return JsonSerializer.Deserialize<CredentialStore>(json, JsonOptions) ?? new CredentialStore();
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to load credential store, returning empty store", ex);
            try
            {
                // On any read, decrypt or parse failure, the file is copied to a name ending in
                // the local time as yyyyMMddHHmmss before an empty store is returned. The copy
                // matters because the next save replaces the original with only the new entries. A
                // failed copy is silently ignored.
                var backupPath = _storePath + ".corrupted." + DateTime.Now.ToString("yyyyMMddHHmmss");
                System.IO.File.Copy(_storePath, backupPath);
                _logger.LogInfo("SCS", $"Backed up corrupted credentials to: {backupPath}");
            }
            catch { }
            return new CredentialStore();
        }
    }

    private void SaveCredentialStore(CredentialStore store)
    {
        var directory = System.IO.Path.GetDirectoryName(_storePath);
        // Checked again here because the folder may have been removed after construction.
        if (!System.IO.Directory.Exists(directory))
        {
            System.IO.Directory.CreateDirectory(directory!);
        }

        // The whole store is serialized and the file is overwritten in one WriteAllBytes call;
        // single entries are never updated in place.
        var json = JsonSerializer.Serialize(store, JsonOptions);
        var plainBytes = System.Text.Encoding.UTF8.GetBytes(json);
        var encryptedData = DatCrypto.Encrypt(plainBytes, CredentialFileSeed);
        System.IO.File.WriteAllBytes(_storePath, encryptedData);
    }

    private void MigrateLegacyFormat()
    {
        // No file means nothing to migrate; LoadCredentialStore later treats that as an empty
        // store.
        if (!System.IO.File.Exists(_storePath))
        {
            return;
        }

        try
        {
            var fileData = System.IO.File.ReadAllBytes(_storePath);
            string json;

            try
            {
                // First tries the current layout. DatCrypto-wrapped JSON with a version of 3 or
                // more, including JSON without a version, needs no change.
                var decrypted = DatCrypto.Decrypt(fileData, CredentialFileSeed);
                json = System.Text.Encoding.UTF8.GetString(decrypted);

                var v3Store = JsonSerializer.Deserialize<CredentialStore>(json, JsonOptions);
                if (v3Store?.Version >= 3)
                {
                    return;
                }
            }
            catch
            {
                // If decryption or parsing throws, the raw file bytes are taken as plain JSON text
                // from an older layout.
                json = System.Text.Encoding.UTF8.GetString(fileData);
            }

            try
            {
                // Only the version field decides here, and version 2 text is parsed again as the
                // v2 shape. If decryption succeeded but the version was below 3, this check and
                // the next one run on that decrypted text.
                var v2Store = JsonSerializer.Deserialize<CredentialStore>(json, JsonOptions);
                if (v2Store?.Version == 2)
                {
                    MigrateFromV2(json);
                    return;
                }
            }
            catch { }

            try
            {
                // Without JsonOptions or a version, the oldest layout is read as a flat map from
                // key to byte array, each array read from a Base64 string. An empty map leaves the
                // file as it is, and a parse failure is only logged as a warning.
                var v1Store = JsonSerializer.Deserialize<Dictionary<string, byte[]>>(json);
                if (v1Store != null && v1Store.Count > 0)
                {
                    MigrateFromV1(v1Store);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("SCS", $"Legacy v1 migration failed: {ex.Message}");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("SCS", $"Migration check failed: {ex.Message}");
        }
    }

    private void MigrateFromV1(Dictionary<string, byte[]> legacyStore)
    {
        _logger.LogInfo("SCS", $"Migrating {legacyStore.Count} v1 credentials to v3");
        // Builds a fresh store, so nothing from the old file survives except these entries.
        var store = new CredentialStore { Version = 3 };

        foreach (var (key, passwordBytes) in legacyStore)
        {
            // Each old key is split and rehashed; two old keys that parse to the same pair leave
            // only one entry.
            var (serverId, username) = PrimalAccount.ParseCredentialKey(key);
            var hashedKey = CreateHashedKey(serverId, username);

            // The old password bytes are Base64-encoded as they are rather than passed through
            // Encrypt, while the other fields are encrypted with the current key.
            store.Credentials[hashedKey] = new CredentialEntry
            {
                EncryptedUsername = Convert.ToBase64String(Encrypt(username)),
                EncryptedServerId = Convert.ToBase64String(Encrypt(serverId)),
                EncryptedServerName = Convert.ToBase64String(Encrypt(string.Empty)),
                EncryptedPassword = Convert.ToBase64String(passwordBytes)
            };
        }

        var backupPath = _storePath + ".v1.backup";
        // The old file is copied before it is overwritten; overwrite: true replaces a backup left
        // by an earlier run.
        System.IO.File.Copy(_storePath, backupPath, overwrite: true);

        SaveCredentialStore(store);
        _logger.LogInfo("SCS", "V1 to V3 migration complete");
    }

    private void MigrateFromV2(string json)
    {
        try
        {
            var v2Store = JsonSerializer.Deserialize<LegacyCredentialStoreV2>(json, JsonOptions);
            // An empty v2 store, or one whose credentials did not parse, is left untouched on
            // disk.
            if (v2Store?.Credentials == null || v2Store.Credentials.Count == 0)
            {
                return;
            }

            _logger.LogInfo("SCS", $"Migrating {v2Store.Credentials.Count} v2 credentials to v3");
            var store = new CredentialStore { Version = 3 };

            foreach (var (oldKey, entry) in v2Store.Credentials)
            {
                // New keys are computed from the plain v2 server ID and username; the old
                // dictionary keys are discarded.
                var hashedKey = CreateHashedKey(entry.ServerId, entry.Username);

                store.Credentials[hashedKey] = new CredentialEntry
                {
                    EncryptedUsername = Convert.ToBase64String(Encrypt(entry.Username)),
                    EncryptedServerId = Convert.ToBase64String(Encrypt(entry.ServerId)),
                    EncryptedServerName = Convert.ToBase64String(Encrypt(entry.ServerName ?? string.Empty)),
                    EncryptedPassword = entry.EncryptedPassword
                };
            }

            var backupPath = _storePath + ".v2.backup";
            System.IO.File.Copy(_storePath, backupPath, overwrite: true);

            SaveCredentialStore(store);
            _logger.LogInfo("SCS", "V2 to V3 migration complete");
        }
        catch (Exception ex)
        {
            // Logged and not rethrown, so construction continues with whatever the file holds at
            // that point.
            _logger.LogWarning("SCS", $"V2 migration failed: {ex.Message}");
        }
    }

    private static string CreateHashedKey(string serverId, string username)
    {
        // The joined pair is hashed with SHA-256 and Base64-encoded, which always gives 44
        // characters. There is no salt, so the same pair gives the same key on any machine, and
        // case differences produce different keys.
        var combined = $"{serverId}:{username}";
        var hash = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(combined));
        return Convert.ToBase64String(hash);
    }

    private byte[] Encrypt(string plainText)
    {
        // Aes.Create defaults to CBC mode with PKCS7 padding; the 32-byte key selects AES-256.
        using var aes = Aes.Create();
        aes.Key = _masterKey;
        // Reading IV before setting it yields a fresh random 16-byte IV for this object, so each
        // call encrypts with a new one.
        var iv = aes.IV;

        using var encryptor = aes.CreateEncryptor(aes.Key, iv);
        var plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        var encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        // The output is IV then ciphertext. For example, "alice" is 5 UTF-8 bytes padded to one
        // 16-byte block, giving 32 bytes and 44 Base64 characters. An empty string still produces
        // one full padding block, so it is also 32 bytes.
        var result = new byte[iv.Length + encryptedBytes.Length];
        Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
        Buffer.BlockCopy(encryptedBytes, 0, result, iv.Length, encryptedBytes.Length);

        return result;
    }

    private string DecryptValue(byte[] cipherData)
    {
        using var aes = Aes.Create();
        aes.Key = _masterKey;

        // The IV length comes from the algorithm, 16 bytes, and is read from the front of the
        // input, matching the layout Encrypt writes.
        var iv = new byte[aes.IV.Length];
        Buffer.BlockCopy(cipherData, 0, iv, 0, iv.Length);

        // With input shorter than 16 bytes the copy above already throws, and callers rely on
        // their catch blocks for such data.
        var cipherBytes = new byte[cipherData.Length - iv.Length];
        Buffer.BlockCopy(cipherData, iv.Length, cipherBytes, 0, cipherBytes.Length);

        aes.IV = iv;
        using var decryptor = aes.CreateDecryptor();
        // Data written under another key generally fails the padding check here and throws, which
        // is what happens to old entries after the salt or identity inputs change.
        var decryptedBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        return System.Text.Encoding.UTF8.GetString(decryptedBytes);
    }

    private byte[] InitializeSalt()
    {
        try
        {
            if (System.IO.File.Exists(_saltFilePath))
            {
                var existingSalt = System.IO.File.ReadAllBytes(_saltFilePath);
                // Only a 32-byte file is accepted. Any other length, including an empty file, is
                // replaced by a new random salt, which changes the master key so entries written
                // earlier no longer decrypt.
                if (existingSalt.Length == 32)
                {
                    _logger.LogDebug("SCS", "Loaded existing salt");
                    return existingSalt;
                }
                _logger.LogWarning("SCS", "Existing salt has invalid length, regenerating");
            }

            var newSalt = RandomNumberGenerator.GetBytes(32);

            var directory = System.IO.Path.GetDirectoryName(_saltFilePath);
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory!);
            }

            // The salt is saved before it is returned, so the next start derives the same key.
            System.IO.File.WriteAllBytes(_saltFilePath, newSalt);
            _logger.LogInfo("SCS", "Generated and saved new salt");

            try
            {
                // Hiding the file is only attempted on Windows, and a failure there is logged but
                // does not stop initialization.
                if (OperatingSystem.IsWindows())
                {
                    System.IO.File.SetAttributes(_saltFilePath, System.IO.FileAttributes.Hidden);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("SCS", $"Could not hide salt file: {ex.Message}");
            }

            return newSalt;
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to initialize salt", ex);
            // Rethrown so the constructor fails, since no key can be derived without a salt.
            throw;
        }
    }

    private byte[] GenerateMasterKey()
    {
        try
        {
            // The key depends on the machine name, user name, OS version string and the first
            // active non-loopback adapter's MAC. The last two are kept beside the salt as they
            // stood at the first start, so an OS update or a different adapter coming up first
            // keeps the key; a new machine or user name gives a different key, and existing
            // entries then fail to decrypt.
            var machineId = Environment.MachineName;
            var userName = Environment.UserName;
            var osDescription = Environment.OSVersion.ToString();
            var macAddress = System.Net.NetworkInformation.NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback
                                && nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault() ?? string.Empty;

            var identityPath = _saltFilePath + ".id";
            if (!System.IO.File.Exists(identityPath))
            {
                System.IO.File.WriteAllText(identityPath, $"{osDescription}|{macAddress}");
            }

            // Example: machine HOST, user user1 and identity file text "os|mac" combine into
            // "HOST|user1|os|mac". With no active adapter, the identity text ends in a bare "|".
            var combinedIdentity = $"{machineId}|{userName}|{System.IO.File.ReadAllText(identityPath)}";

            // PBKDF2 with SHA-256, 100000 iterations and the 32-byte salt stretches the identity
            // text into the key. Changing any of these parameters gives a different key, and
            // existing entries would then no longer decrypt.
            using var rfc2898DeriveBytes = new Rfc2898DeriveBytes(
                System.Text.Encoding.UTF8.GetBytes(combinedIdentity),
                _salt,
                100000,
                HashAlgorithmName.SHA256);

            // 32 bytes form the AES-256 key that Encrypt and DecryptValue use.
            return rfc2898DeriveBytes.GetBytes(32);
        }
        catch (Exception ex)
        {
            _logger.LogError("SCS", "Failed to generate master key", ex);
            throw;
        }
    }

    #endregion
}
