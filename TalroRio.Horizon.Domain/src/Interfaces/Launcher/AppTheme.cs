namespace TalroRio.Horizon.Domain.Interfaces.Launcher;

/// <summary>
/// Visual themes available for the launcher.
/// </summary>
public enum AppTheme
{
    /// <summary>
    /// Themes are numbered in declared order, so new ones should be added at the end if the number
    /// is stored.
    /// </summary>
    Dark,
    Light,
    ConquerClassic,
    MidnightBlue,
    Forest,
    Oled,
    Frappe,
    EtherealLight,
    PrimalOG
}
