/*
 * Holds one screen resolution choice with its position, size and label.
 */
namespace TalroRio.Horizon.Client.ViewModels.Settings;

public class ResolutionOption
{
    public int Index { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public string DisplayName { get; set; } = string.Empty;
}
