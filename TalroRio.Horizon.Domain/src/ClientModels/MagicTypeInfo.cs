namespace TalroRio.Horizon.Domain.ClientModels
{
    /// <summary>
    /// Skill definition whose fields mirror tags of a magic record; Id is the unique identifier and
    /// Type holds the type attribute.
    /// </summary>
    public class MagicTypeInfo
    {
        /// <summary>
        /// 唯一标识符（与 <magic id="">）
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// 技能名称（对应 NAME 字段），例如 "炽羽闪"
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 技能类型（<sort> 标签）
        /// </summary>
        public ushort Sort { get; set; }

        /// <summary>
        /// 技能释放地形要求（<ground> 标签）
        ///  无需地对象＝0
        ///  有效地形＝1
        ///  有效地块＝2
        ///  脚边有效对象＝3
        ///  脚边有效地形＝4
        ///  脚边有效地块＝5
        /// </summary>
        public uint Ground { get; set; }

        /// <summary>
        /// 范围类型（<multi> 标签）
        /// </summary>
        public uint Multi { get; set; }

        /// <summary>
        /// 目标类型（<target> 标签）
        /// -1=无; 0=敌对＋； 1=友方+; 2=任意; 3=自身; 4=友方玩家;
        /// </summary>
        public uint Target { get; set; }

        /// <summary>
        /// 犯罪值（<crime> 标签）
        /// </summary>
        public uint Crime { get; set; }

        /// <summary>
        /// 所需技能（<reqProf> 标签）
        /// </summary>
        public uint ReqProf { get; set; }

        /// <summary>
        /// 所需技能等级（<reqLevel> 标签）
        /// </summary>
        public byte ReqLevel { get; set; }

        /// <summary>
        /// 消耗 MP（<useMp> 标签）
        /// </summary>
        public ushort UseMp { get; set; }

        /// <summary>
        /// 技能威力（<power> 标签）
        /// </summary>
        public uint Power { get; set; }

        /// <summary>
        /// 吟唱时间（<intoneSpeed> 标签，单位：ms）
        /// </summary>
        public uint IntoneSpeed { get; set; }

        /// <summary>
        /// 额外增加威力（<percent> 标签）
        /// </summary>
        public uint Percent { get; set; }

        /// <summary>
        /// 熟练度评比数值（<step> 标签）
        /// </summary>
        public uint Step { get; set; }

        /// <summary>
        /// 范围大小（<range> 标签，单位：0.01 格）
        /// </summary>
        public ushort Range { get; set; }

        /// <summary>
        /// 最大有效距离（<distance> 标签，单位：0.01 格）
        /// </summary>
        public ushort Distance { get; set; }

        /// <summary>
        /// 状态模式
        /// 0=乙类技能;
        /// 1=一般性丙类技能;
        /// 2=甲类技能;
        /// 3=丙类技能（放下武器）;
        /// 4=丙类技能（允许与剑同时使用）;
        /// 5=丙类技能（放下武器)并碎甲;
        /// </summary>
        public uint Status { get; set; }

        /// <summary>
        /// 所需专业（<needProf> 标签）
        /// </summary>
        public uint NeedProf { get; set; }

        /// <summary>
        /// 所需经验（<needExp> 标签）
        /// </summary>
        public uint NeedExp { get; set; }

        /// <summary>
        /// 所需等级（<needLevel> 标签）
        /// </summary>
        public uint NeedLevel { get; set; }

        /// <summary>
        /// 选择使用后是否清除 XP（<useXp> 标签）
        /// </summary>
        public byte UseXp { get; set; }

        /// <summary>
        /// 武器攻击有无响应（<weaponHit> 标签）
        /// </summary>
        public byte WeaponHit { get; set; }

        /// <summary>
        /// 所需物品（<useItem> 标签）
        /// </summary>
        public uint UseItem { get; set; }

        /// <summary>
        /// 下一个技能序号（<next> 标签）
        /// </summary>
        public uint NextMagic { get; set; }

        /// <summary>
        /// 技能延迟（<delay> 标签，单位：ms）
        /// </summary>
        public uint DelayMs { get; set; }

        /// <summary>
        /// 所需物品数量（<useItemNum> 标签）
        /// </summary>
        public ushort UseItemNum { get; set; }

        /// <summary>
        /// 释放目标种类（<target_type> 标签）
        /// </summary>
        public byte Target_Type { get; set; }

        /// <summary>
        /// 自动启用（<autoActive> 标签）
        /// 为 1 表示自动使用
        /// </summary>
        public byte AutoActive { get; set; }

        /// <summary>
        /// 是否显示光效落点（<floorAttr> 标签）
        /// </summary>
        public byte FloorAttr { get; set; }

        /// <summary>
        /// 是否自动学习（<autoLearn> 标签）
        /// </summary>
        public byte AutoLearn { get; set; }

        /// <summary>
        /// 升级到此 level 开放此技能手册（<learnLevel> 标签）
        /// </summary>
        public byte LearnLevel { get; set; }

        /// <summary>
        /// 判断释放前丢弃武器（<dropWeapon> 标签）
        /// </summary>
        public byte DropWeapon { get; set; }

        /// <summary>
        /// 所需活力（<useEp> 标签）
        /// </summary>
        public uint UseEp { get; set; }

        /// <summary>
        /// 武器子类（<weaponsubtype> 标签）
        /// </summary>
        public uint WeaponSubtype { get; set; }

        /// <summary>
        /// 法术动作过程总次数（<ActiveTimes> 标签）
        /// </summary>
        public uint ActiveTimes { get; set; }

        /// <summary>
        /// 配置气血战斗状态下自动学习（<AutoLearnBattleeff> 标签）
        /// </summary>
        public uint AutoLearnBattleeff { get; set; }

        /// <summary>
        /// 活动消耗比例（<useEpRate> 标签，单位：0.1%）
        /// </summary>
        public ushort UseEpRate { get; set; }

        /// <summary>
        /// type 属性（例如 "3060"）
        /// </summary>
        public uint Type { get; set; }
    }
}
