using System;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a parsed record from 3DEffect.dbc.
/// </summary>
public class Dbc3DEffectRecord
{
    /// <summary>
    /// ID of the effect.
    /// </summary>
    public uint EffectId { get; set; }

    /// <summary>
    /// Type of the effect.
    /// </summary>
    public ushort EffectType { get; set; }

    /// <summary>
    /// Attribute of the effect.
    /// </summary>
    public uint EffectAttribute { get; set; }

    /// <summary>
    /// Anim level of the effect, determines which animation(s) will be played on effect.
    /// Warrior = 1, Mage = 2, Gongfu = 3, Archer = 4, Assassin = 5, Swordsman = 6, Monk = 7,
    /// NinjaBro=8, Gunner=9, Taoist = 10, Samurai = 11, Component = 10, Parry = 11, Recoiless = 12,
    /// MultiShot = 13, SpeedGun = 14, Human = 99, If actor=monster: Single = 65, Double = 66, Triple = 67
    /// If actor=weapon weapon = 30, Crawl = 50, Try1, Try2, Try3, Try4
    /// </summary>
    public uint AnimForce { get; set; }

    /// <summary>
    /// Anim types of the effect.
    /// Attack, MultiAttack, XpAttack, Magic, Walk, ActionBuffBegin, XpSkill,
    /// XpSkill1, XpSkill2, XpSkill3, ActionBuffEnd, Die, Peace1, Peace2, Stand,
    /// RunAttack, MultiAttack2, Special1, Special2, Ride, Run, Cold, Taunt, War Dance, SoloDance,
    /// FightAction1-FightAction8 / Fight1-Fight8, BuffDef1-BuffDef7, SpellRoul1, SpellRoul2, Sit,
    /// HitBack1a, Swim, Hit1-Hit4, Magic4, Dead, Dead2, Magic2, Single, Double, Triple, Magic3,
    /// MagicSpecial63, BuffBegin100-BuffEnd111, HitBack2, FireSuit
    ///
    /// Component: Rotate, Hit, Rotate2, Rotate3, Stop, Rotate4, Rotate5, Rotate6, Rotate7, HideStart, Effect, Effect2, HideEnd, Start, End,
    /// WeaponMagic: Magic1, Magic2, BuffUse1, BuffUse2, BuffUse3, XpSkill, Try1, Try2, Try3, Try4
    /// </summary>
    public List<uint> AnimTypes { get; } = new();

    /// <summary>
    /// Warrior/mage.
    /// </summary>
    public List<uint> AnimDetails { get; } = new();

    /// <summary>
    /// 0 = right, 1 = left, 2 = sprite, 3 = attack2(Lightning optional).
    /// </summary>
    public uint EffectPosition { get; set; }

    /// <summary>
    /// Represents the model file name of the effect.
    /// </summary>
    public List<ushort> ModelFileName1 { get; } = new();

    /// <summary>
    /// Animation controls.
    /// </summary>
    public List<ushort> AnimControls { get; } = new();
    
    /// <summary>
    /// Represents the model file name of the effect.
    /// </summary>
    public List<ushort> ModelFileName2 { get; } = new();

    /// <summary>
    /// Effect height.
    /// </summary>
    public uint EffectHeight { get; set; }

    /// <summary>
    /// 0 = follow target, 1 = stay, 2 = xy animation, 3 = xyz animation.
    /// </summary>
    public uint EffectStyle { get; set; }

    /// <summary>
    /// Skill types that use this effect.
    /// </summary>
    public List<uint> SkillTypes { get; } = new();

    /// <summary>
    /// If effect is sprite.
    /// </summary>
    public ushort IsSprite { get; set; }

    /// <summary>
    /// If effect is censored.
    /// </summary>
    public ushort IsCensor { get; set; }
    
    /// <summary>
    /// If use sprite alpha.
    /// </summary>
    public ushort IsAlpha { get; set; }

    /// <summary>
    /// True if the effect is 2D.
    /// </summary>
    public bool Is2D { get; set; }

    /// <summary>
    /// Weapon Sub types.
    /// </summary>
    public List<long> Types { get; } = new();
}
