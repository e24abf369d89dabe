/*
 * Holds one item type record as fixed-width numeric fields plus a name, with no behavior or checks
 * of its own. Each field's type sets its range: byte fields such as RequiredLevel, Gem1 and Color
 * stay within 0–255, short fields such as Defense and Life can go negative, and ushort fields such
 * as MaxAttack and Weight cannot.
 */
namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents an item type entry loaded from itemtype.dat (or .7z).
/// </summary>
public class ItemTypeInfo
{
    public uint Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public byte Type { get; set; }
    public uint RequiredProfession { get; set; }
    public byte RequiredLevel { get; set; }
    public byte RequiredSex { get; set; }
    public ushort RequiredWeaponSkill { get; set; }
    public uint Monopoly { get; set; }
    public ushort Weight { get; set; }
    public uint Price { get; set; }
    public uint Action { get; set; }
    /// <summary>
    /// Nothing here keeps MinAttack at or below MaxAttack; they are set independently.
    /// </summary>
    public ushort MaxAttack { get; set; }
    public ushort MinAttack { get; set; }
    public short Defense { get; set; }
    public short Dexterity { get; set; }
    public short Dodge { get; set; }
    public short Life { get; set; }
    public short Mana { get; set; }
    public ushort AttackRange { get; set; }
    public ushort AttackSpeed { get; set; }
    public short MagicAttack { get; set; }
    public short MagicDefense { get; set; }
    public byte Gem1 { get; set; }
    public byte Gem2 { get; set; }
    public uint Magic1 { get; set; }
    public uint Magic2 { get; set; }
    public uint Magic3 { get; set; }
    /// <summary>
    /// No rule here ties Amount to AmountLimit.
    /// </summary>
    public uint Amount { get; set; }
    public uint AmountLimit { get; set; }
    public byte Status { get; set; }
    public byte Color { get; set; }
}
