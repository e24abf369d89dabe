using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Settings;

/// <summary>
/// ViewModel for an individual effect category group with toggle functionality.
/// </summary>
public class EffectCategoryGroup : ReactiveObject
{
    private readonly EffectsSettingsViewModel? _parentViewModel;

    /// <summary>
    /// Gets the effect category.
    /// </summary>
    public EffectCategory Category { get; init; }

    /// <summary>
    /// Gets the display name for this category.
    /// </summary>
    public string CategoryName => Category switch
    {
        EffectCategory.Weapons => "⚔️ Weapon Super Effects",
        EffectCategory.WeaponSkills => "🗡️ Weapon Skills",
        EffectCategory.Taoist => "☯️ Taoist",
        EffectCategory.Archer => "🏹 Archer",
        EffectCategory.Warrior => "🛡️ Warrior",
        EffectCategory.Trojan => "⚡ Trojan",
        EffectCategory.XpSkills => "💫 XP Skills",
        EffectCategory.MiscSpells => "✨ Misc Spells",
        EffectCategory.Items => "🎒 Items",
        EffectCategory.Character => "👤 Character",
        EffectCategory.Monsters => "👹 Monsters",
        EffectCategory.UI => "🖥️ UI",
        EffectCategory.Other => "📦 Other",
        _ => "📦 Other"
    };

    /// <summary>
    /// Gets the EffectCollections in this category.
    /// </summary>
    public ObservableCollection<EffectCollection> Collections { get; init; } = new();

    /// <summary>
    /// Gets the total number of effects in this category.
    /// </summary>
    public int TotalEffects => Collections.Sum(c => c.EffectCount);

    /// <summary>
    /// Gets the count of enabled effects in this category.
    /// </summary>
    public int EnabledCount => Collections.Count(c => c.IsEnabled);

    private bool _isExpanded = true;

    /// <summary>
    /// Gets or sets whether the category is expanded.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>
    /// Gets whether all non-blocked effects in this category are enabled.
    /// </summary>
    public bool IsAllEnabled
    {
        get
        {
            // An empty category counts as not all enabled, even though All would return true.
            if (Collections.Count == 0)
                return false;

            // Blocked collections are ignored; if every collection is blocked, All over an empty
            // set returns true.
            return Collections.Where(c => !c.IsBlocked).All(c => c.IsEnabled);
        }
    }

    /// <summary>
    /// Gets whether any effects in this category are enabled.
    /// </summary>
    public bool IsAnyEnabled => Collections.Any(c => c.IsEnabled);

    /// <summary>
    /// Command to toggle all effects in this category.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ToggleCategoryCommand { get; }

    /// <summary>
    /// Without a parent the toggle command does nothing, so such a group is display only.
    /// </summary>
    public EffectCategoryGroup(EffectsSettingsViewModel? parentViewModel = null)
    {
        _parentViewModel = parentViewModel;
        ToggleCategoryCommand = ReactiveCommand.CreateFromTask(ToggleCategoryAsync);
    }

    /// <summary>
    /// Toggles all effects in this category.
    /// </summary>
    private async Task ToggleCategoryAsync()
    {
        if (_parentViewModel == null)
            return;

        // If anything is enabled the toggle turns the whole category off; only a fully disabled
        // category is switched on.
        var enableAll = !IsAnyEnabled;
        await _parentViewModel.ToggleCategoryAsync(Category, enableAll);
    }

    /// <summary>
    /// Raises property changed notifications for IsAnyEnabled and IsAllEnabled.
    /// Called when individual effects are toggled.
    /// </summary>
    public void RaiseEnabledChanged()
    {
        // These values are computed from Collections, which does not notify on IsEnabled changes,
        // so callers must invoke this after any toggle.
        this.RaisePropertyChanged(nameof(IsAllEnabled));
        this.RaisePropertyChanged(nameof(IsAnyEnabled));
        this.RaisePropertyChanged(nameof(EnabledCount));
    }
}
