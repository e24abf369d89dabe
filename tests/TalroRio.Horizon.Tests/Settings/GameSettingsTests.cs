using System.IO.Compression;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Application.Services.SettingsServices.EffectServices;
using TalroRio.Horizon.Client.Converters;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Client.Views.Components;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Infrastructure.Helpers;
using TalroRio.Horizon.Infrastructure.Services;
using TalroRio.Horizon.Tests.Infrastructure;

namespace TalroRio.Horizon.Tests.Settings;

/// <summary>
/// The settings page of an installed client (a copy of stubs/GameClient), driven through the view models the
/// page binds to, as the client's settings button opens it (SetLockedClient on the selected client).
/// </summary>
[Collection(StandInCollection.Name)]
public class GameSettingsTests(StandIn standIn)
{
    [AvaloniaFact]
    public async Task Display_and_login_music_are_written_and_shown_again_after_a_restart()
    {
        var (settings, client) = await Open(null);
        var display = settings.DisplayAudioSettings;
        Assert.Equal("1280 x 720", display.SelectedResolution!.DisplayName);
        // These are the defaults read from the copied client's ini files.
        Assert.Equal((60, 50, false), (display.FpsCap, display.Volume, display.IsFullscreen));

        display.SelectedResolution = display.Resolutions.Single(r => r.DisplayName == "1600 x 900");
        display.FpsCap = 144;
        display.IsFullscreen = true;
        display.Volume = 76;

        // The setters write the ini files at once; no save step is needed.
        var setup = File.ReadAllText(Ini(client, "GameSetUp.ini"));
        Assert.Contains("ScrWidth=1600", setup);
        Assert.Contains("Height=900", setup);
        Assert.Contains("Fps=144", setup);
        Assert.Contains("FullScreen=1", setup);
        Assert.Contains("volume=76", File.ReadAllText(Ini(client, "flashlogin.ini")));

        // A new launcher over the same folder reads the values back from the files.
        display = (await Open(client)).Settings.DisplayAudioSettings;
        Assert.Equal(("1600 x 900", 144, 76, true), (display.SelectedResolution!.DisplayName, display.FpsCap, display.Volume, display.IsFullscreen));
    }

    [AvaloniaFact]
    public async Task Shadow_presets_show_their_previews_and_the_applied_one_is_active_after_a_restart()
    {
        var (settings, client) = await Open(null);
        var shadows = settings.ShadowsSettings;
        Assert.Equal(["OG", "shadow_1_2048[Soft]"], shadows.AvailableShadows.Select(s => s.Name));
        Assert.Equal("OG", shadows.ActiveShadow!.Name);
        var preview = new FilePathToBitmapConverter().Convert(shadows.AvailableShadows[1].PreviewPath, typeof(Bitmap), null, null!);
        Assert.IsType<Bitmap>(preview);

        await shadows.SelectShadowCommand.Execute(shadows.AvailableShadows[1]);

        // Applying a preset copies simpleShadow.dds out of its zip over the shadow file the client
        // uses.
        using (var zip = ZipFile.OpenRead(Path.Combine(client, "data/pic/shadow/ShadowsPak/shadow_1_2048[Soft].zip")))
        using (var dds = new MemoryStream())
        {
            zip.GetEntry("simpleShadow.dds")!.Open().CopyTo(dds);
            Assert.Equal(dds.ToArray(), File.ReadAllBytes(Path.Combine(client, "data/pic/shadow/simpleShadow.dds")));
        }
        Assert.Equal("shadow_1_2048[Soft]", (await Open(client)).Settings.ShadowsSettings.ActiveShadow!.Name);
    }

    [AvaloniaFact]
    public async Task Effects_toggle_one_a_category_all_and_restore_in_the_ini_dbc_and_wdb()
    {
        var (settings, client) = await Open(null);
        var effects = settings.EffectsSettings;
        // The stand-in's spells, items and the fixed collections, sorted into categories as the client does.
        Assert.Equal([EffectCategory.Weapons, EffectCategory.Taoist, EffectCategory.Character], effects.CategoryGroups.Select(g => g.Category));
        Assert.Equal(["FireCircle", "Thunder"], effects.CategoryGroups.Single(g => g.Category == EffectCategory.Taoist).Collections.Select(c => c.Name));

        await effects.ToggleCollectionCommand.Execute(effects.Collections.Single(c => c.Name == "Thunder"));
        // Toggling runs in the background. Six collections with Thunder off leave 5 enabled.
        await Until(() => !effects.IsLoading && effects.StatusText.EndsWith("5 enabled"));
        Assert.Equal(["cursor01", "firecircle01", "swordlight", "bodyglow", "LevelUp", "gamebow"], Sections(client));
        Assert.DoesNotContain("thunder01", Records(client, "3DEffect.dbc"));
        Assert.DoesNotContain("thunder01", Records(client, "c3.wdb"));

        // The Character category holds three collections, so turning it off takes 5 down to 2.
        await effects.ToggleCategoryAsync(EffectCategory.Character, false);
        await Until(() => !effects.IsLoading && effects.StatusText.EndsWith("2 enabled"));
        Assert.Equal(["cursor01", "firecircle01", "swordlight"], Sections(client));

        effects.SearchText = "fire";
        Assert.Equal("FireCircle", Assert.Single(effects.Collections).Name);
        effects.ClearFiltersCommand.Execute().Subscribe();
        // Clearing the filters brings back all six collections.
        Assert.Equal(6, effects.Collections.Count);

        // Effects no collection names stay, so the ini can still be read for "restore".
        await effects.DisableAllCommand.Execute();
        // The leading space keeps "10 enabled" from matching.
        await Until(() => !effects.IsLoading && effects.StatusText.EndsWith(" 0 enabled"));
        Assert.Equal(["cursor01"], Sections(client));
        Assert.Empty(Records(client, "c3.wdb"));

        await effects.RestoreAllCommand.Execute();
        await Until(() => !effects.IsLoading && effects.StatusText.EndsWith("6 enabled"));
        // Seven sections are cursor01 plus the six restored effects.
        Assert.Equal(7, Sections(client).Length);
        Assert.Equal(6, Records(client, "3DEffect.dbc").Count);
        Assert.Equal(6, Records(client, "c3.wdb").Count);

        await effects.ToggleCategoryAsync(EffectCategory.Taoist, false);
        await Until(() => !effects.IsLoading && effects.StatusText.EndsWith("4 enabled"));
        // The reopened page has to read the disabled state back from the files.
        var again = (await Open(client)).Settings.EffectsSettings;
        Assert.Equal([false, false], again.Collections.Where(c => c.Category == EffectCategory.Taoist).Select(c => c.IsEnabled));
        Assert.EndsWith("4 enabled", again.StatusText);

        await again.EnableAllCommand.Execute();
        await Until(() => !again.IsLoading && again.StatusText.EndsWith("6 enabled"));
        // Enabling everything leaves c3.wdb byte for byte equal to its backup.
        Assert.Equal(File.ReadAllBytes(Ini(client, "c3.wdb.backup")), File.ReadAllBytes(Ini(client, "c3.wdb")));
    }

    [AvaloniaFact]
    public async Task Import_through_the_toast_copies_the_other_clients_settings_files()
    {
        var (source, _) = await Open(null);
        source.DisplayAudioSettings.Volume = 5;
        source.DisplayAudioSettings.FpsCap = 30;
        await source.ShadowsSettings.SelectShadowCommand.Execute(source.ShadowsSettings.AvailableShadows[1]);
        await source.EffectsSettings.ToggleCategoryAsync(EffectCategory.Weapons, false);
        var from = source.SelectedClient!.ClientPath!;

        var (target, client) = await Open(null, from);
        // Without flashlogin.ini on the source, the target keeps its own volume of 50 instead of
        // the source's 5.
        File.Delete(Ini(from, "flashlogin.ini"));
        var host = new Window { Content = new Message.Avalonia.MessageHost { HostId = "CenterDown" } };
        host.Show();
        // The command only finishes once the toast's choice is made, so it is started before the
        // toast is used.
        var import = target.ImportSettingsCommand.Execute().ToTask();
        ImportSettingsToastCard? card = null;
        // The toast appears in the MessageHost whose HostId is "CenterDown".
        await Until(() => (card = host.GetLogicalDescendants().OfType<ImportSettingsToastCard>().FirstOrDefault()) != null);
        var combo = card!.FindControl<ComboBox>("SourceClientCombo")!;
        combo.SelectedItem = combo.Items.Cast<PrimalClient>().Single(c => c.ClientPath == from);
        card!.FindControl<Button>("ImportButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await import;

        Assert.Equal(File.ReadAllText(Ini(from, "GameSetUp.ini")), File.ReadAllText(Ini(client, "GameSetUp.ini")));
        // The display page shows the imported values, so a later change there does not write the old ones back.
        Assert.Equal(30, target.DisplayAudioSettings.FpsCap);
        Assert.Contains("volume=50", File.ReadAllText(Ini(client, "flashlogin.ini")));
        // Weapons were turned off on the source, and the import carries that over.
        Assert.DoesNotContain("swordlight", Sections(client));
        Assert.Equal(File.ReadAllBytes(Path.Combine(from, "data/pic/shadow/simpleShadow.dds")),
            File.ReadAllBytes(Path.Combine(client, "data/pic/shadow/simpleShadow.dds")));
        // The shadow page updates asynchronously after the import.
        await Until(() => target.ShadowsSettings.ActiveShadow?.Name == "shadow_1_2048[Soft]");
        host.Close();
    }

    [Fact]
    public void Effect_names_are_categorised_by_pattern_then_by_keyword()
    {
        var categorise = new EffectCategorizationService(null!, null!).CategorizeEffect;
        Assert.Equal("Level Up", categorise("LevelUp-10"));
        Assert.Equal("Weapon Effects", categorise("Backsword_2"));
        Assert.Equal("Super Gem Effects", categorise("fastflash_2"));
        Assert.Equal("Halos & Auras", categorise("GameBow"));
        Assert.Equal("Magic Effects", categorise("m_thunder"));
        Assert.Equal("Fire Effects", categorise("firecircle01"));
        Assert.Equal("Uncategorized", categorise(" "));
    }

    /// <summary>
    /// Opens the settings of a client as a (re)started launcher does: the folder (a fresh copy of the stand-in
    /// client when null) is linked as an installed client, beside <paramref name="other"/> when given.
    /// </summary>
    private async Task<(SettingsViewModel Settings, string Client)> Open(string? client, string? other = null)
    {
        // Every call builds a new provider and home folder, as a restarted launcher would have.
        var services = standIn.Build(out var home);
        if (client == null) Copy(Path.Combine(StandIn.Root, "stubs/GameClient"), client = Path.Combine(home, "client"));
        var software = services.GetRequiredService<IPrimalSoftwareService>();
        // The other client is imported first so the import toast can offer it as a source.
        if (other != null) await software.ImportExistingClientAsync(other, "Other", "modern");
        await software.ImportExistingClientAsync(client, "Client", "modern");
        var state = services.GetRequiredService<IStateService>();
        state.SelectedGameType = "modern";
        // state.Clients is filled by hand, since this test loads no client list.
        foreach (var installed in await software.GetClientsByGameTypeAsync("modern")) state.Clients.Add(installed);
        state.SelectedClient = state.Clients.Single(c => c.ClientPath == client);
        var settings = services.GetRequiredService<SettingsViewModel>();
        settings.SetLockedClient(state.SelectedClient);
        // The page loads asynchronously. The StandIn client has six effect collections and two
        // shadow presets.
        await Until(() => settings.EffectsSettings.Collections.Count == 6 && settings.ShadowsSettings.AvailableShadows.Count == 2);
        return (settings, client);
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls up to 500 × 20 ms (about 10 s), then asserts.
        for (var i = 0; i < 500 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    private static void Copy(string from, string to)
    {
        // Replace swaps every occurrence of from, so that text must appear only as the path's
        // prefix.
        foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        // Creates the root even when the source has no subfolders.
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }

    private static string Ini(string client, string name) => Path.Combine(client, "ini", name);

    private static string[] Sections(string client) => File.ReadAllLines(Ini(client, "3DEffect.ini"))
        .Where(l => l.StartsWith('[')).Select(l => l.Trim('[', ']')).ToArray();

    /// <summary>
    /// .wdb names come from WdbEffectsService; other files are parsed as dbc.
    /// </summary>
    private static List<string> Records(string client, string file) => file.EndsWith(".wdb")
        ? new WdbEffectsService(new Dbc3DEffectParser(), Unused<IStateService>.Create(), new NullLog()).GetCurrentRecordNames(client).ToList()
        : new Dbc3DEffectParser().ParseFile(Ini(client, file)).Select(r => r.Name).ToList();
}
