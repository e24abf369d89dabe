using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Infrastructure.Security;

namespace TalroRio.Horizon.Tests.Infrastructure;

[Collection(InfrastructureAppData.Name)]
public class CredentialStoreTests
{
    [Fact]
    public async Task Stored_credentials_survive_a_new_store_and_a_damaged_file_reads_as_empty()
    {
        // Points HOME at a new folder, so the store's file lands there.
        var home = TempDirs.NewAppData();
        var store = new SecureCredentialStore(new NullLog());
        Assert.True(await store.StoreCredentialAsync(new SavedCredential { Username = "alice", ServerId = "eu", ServerName = "Europe", EncryptedPassword = "s3cret" }));
        // A blank username is refused.
        Assert.False(await store.StoreCredentialAsync(new SavedCredential { Username = " ", ServerId = "eu" }));

        var file = Path.Combine(home, ".config", "Primal", "credentials.dat");
        // The username must not appear in the file as plain text.
        Assert.DoesNotContain("alice", File.ReadAllText(file));

        var reopened = new SecureCredentialStore(new NullLog());
        var saved = await reopened.GetCredentialAsync("eu", "alice");
        // Reading a credential gives a placeholder in place of the password; only GetPasswordAsync
        // returns it.
        Assert.Equal(("alice", "Europe", "[ENCRYPTED]"), (saved!.Username, saved.ServerName, saved.EncryptedPassword));
        Assert.Equal("s3cret", await reopened.GetPasswordAsync("eu", "alice"));
        Assert.Null(await reopened.GetCredentialAsync("us", "alice"));

        await reopened.DeleteCredentialAsync("eu", "alice");
        Assert.Empty(await reopened.ListCredentialsAsync());

        // A damaged file reads as empty and is moved aside with a .corrupted suffix.
        File.WriteAllBytes(file, [ 1, 2, 3 ]);
        Assert.Empty(await reopened.ListCredentialsAsync());
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(file)!, "credentials.dat.corrupted.*"));
    }
}
