namespace TalroRio.Horizon.Domain.Enums;

/// <summary>
/// Categories for organizing spell/skill effects in the manager UI.
/// </summary>
public enum EffectCategory
{
    /// <summary>Weapon animations (Gauntlet, Dagger, Sword, etc.)</summary>
    Weapons,

    /// <summary>Weapon-specific skill effects (Fury, Kylin Blast, etc.)</summary>
    WeaponSkills,

    /// <summary>Taoist class spells (Thunder, Fire, Spirit, etc.)</summary>
    Taoist,

    /// <summary>Archer class spells (Ray, Scatter, Cyclone, etc.)</summary>
    Archer,

    /// <summary>Warrior class spells</summary>
    Warrior,

    /// <summary>Trojan class spells</summary>
    Trojan,

    /// <summary>XP skills (Thunderspike, Scatterfire, Fan, etc.)</summary>
    XpSkills,

    /// <summary>Miscellaneous spells</summary>
    MiscSpells,

    /// <summary>Item animations (Helmets, Armors, LightOrb, etc.)</summary>
    Items,

    /// <summary>Character spells and effects</summary>
    Character,

    /// <summary>Monster spells</summary>
    Monsters,

    /// <summary>UI effects (XP effects, buttons, effects_special)</summary>
    UI,

    /// <summary>Other effects that don't fit a specific category</summary>
    Other
}
